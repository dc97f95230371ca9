/*
 * Sends text queries to an RDF database server over TCP, defaulting to the loopback address on
 * port 7001. Each runQuery call opens a fresh connection, writes the query followed by " </>",
 * then reads lines until one begins with "#". That line carries the numeric status and ends the
 * exchange by closing the socket. The callback overload passes every other line, split on tabs, to
 * the caller, while the plain overload reads and ignores them; a return of 1 also stands for a
 * failed connect or a stream that ends before any status line.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;

class RdfDbConnection
{
    // the connection/socket stuff

    private readonly IPEndPoint ipe;
    private Socket tcpsocket = null;
    private NetworkStream stream = null;
    private StreamWriter outstr = null;
    private StreamReader instr = null;
    
    // the constructor ensures that we've got a place to connect to

    public RdfDbConnection()
    {
        ipe = new IPEndPoint(IPAddress.Loopback, 7001);
    }

    public RdfDbConnection(string hostname)
    {
        // Only the first resolved address is used; if none resolve, ipe is left unset.
        IPHostEntry host = Dns.Resolve(hostname);

        if (host.AddressList.Length > 0)
        {
            ipe = new IPEndPoint(host.AddressList[0], 7001);
        }
    }

    public RdfDbConnection(string hostname, int port)
    {
        IPHostEntry host = Dns.Resolve(hostname);

        if (host.AddressList.Length > 0)
        {
            ipe = new IPEndPoint(host.AddressList[0], port);
        }
    }

    ~RdfDbConnection()
    {
        close();
    }

    public bool connect()
    {
        // Any existing connection is dropped first, so each query runs on its own socket.
        if (connected())
            close();
		
        try
        {
            tcpsocket = new Socket(ipe.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
        
            tcpsocket.Connect(ipe);
            if (tcpsocket.Connected)
            {
                stream = new NetworkStream(tcpsocket);
                outstr = new StreamWriter(stream);
                instr = new StreamReader(stream);
            }
        
            return true;
        }
        catch (SocketException)
        {
            // A refused or unreachable connection reports false instead of throwing.
            tcpsocket = null;
            return false;
        }
        catch (IOException)
        {
            close();
            return false;
        }
    }

    public bool connected()
    {
        return (tcpsocket != null && tcpsocket.Connected);
    }
    
    public void close()
    {
        if (connected())
            tcpsocket.Close();
        
        tcpsocket = null;
    }

    // provide some useful shortcuts for specific queries

    public int addTriple(string db, string subject, string predicate, string obj)
    {
        // The predicate is written before the subject: addTriple("db", "s", "p", "o") sends
        // "insert into db (p s o)".
        return runQuery("insert into " + db + " (" + predicate + " " + subject + " " + obj + ")");
    }

    // run a query that doesn't return results

    public int runQuery(string query)
    {
        if (!connect())
            return 1;

        // The query is followed by " </>" and a newline, then flushed so it is sent before the
        // read below blocks.
        outstr.Write(query + " </>\n");
        outstr.Flush();

        // get the returned error code

        string responseline;
        for (;;)
        {
            responseline = instr.ReadLine();
            if (responseline == null)
            {
                close();
                return 1;
            }
            if (responseline.StartsWith("#"))
            {
                close();

                // The code is taken from after the '#' up to the first ':', so "#0: ok" yields 0
                // and "#3" with no colon yields 3; non-numeric text makes Convert.ToInt32 throw
                // out of runQuery.
                int delim = responseline.IndexOf(':');

                if (delim >= 1)
                    return Convert.ToInt32(responseline.Substring(1, delim - 1));

                return Convert.ToInt32(responseline.Substring(1));
            }
        }
    }

    // read the results of a query, and send them, in tab-separated form,
    // to a user-specified callback
   
    public delegate void processRecord(string[] record);

    public int runQuery(string query, processRecord process)
    {
        if (!connect())
            return 1;

        outstr.Write(query + " </>\n");
        outstr.Flush();

        // send each record to the callback

        string responseline;
        for (;;)
        {
            responseline = instr.ReadLine();
            if (responseline == null)
            {
                close();
                return 1;
            }
            if (responseline.StartsWith("#"))
            {
                close();

                // Same status parsing as the overload without a callback.
                int delim = responseline.IndexOf(':');

                if (delim >= 1)
                    return Convert.ToInt32(responseline.Substring(1, delim - 1));

                return Convert.ToInt32(responseline.Substring(1));
            }

            // Every non-status line, even an empty one, reaches the callback; an empty line
            // arrives as a single empty field.
            process(responseline.Split('\t'));
        }
    }
}
