// stand-in for the RDFDB server, which can't be had here: it listens on 127.0.0.1, keeps its
// databases in memory and answers create database, insert into and select queries from them
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

class RdfDbServer
{
    public static void Main(string[] args)
    {
        int port = (args.Length > 0 ? Convert.ToInt32(args[0]) : 7001);
        RdfDbServer server = new RdfDbServer(port);
        Console.WriteLine("RDFDB stand-in listening on 127.0.0.1:" + port);
        server.serve();
    }

    public RdfDbServer(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
    }

    // serve one connection after another

    public void serve()
    {
        for (;;)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                try
                {
                    serveClient(client.GetStream());
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }
    }

    void serveClient(NetworkStream stream)
    {
        StreamReader instr = new StreamReader(stream);
        StreamWriter outstr = new StreamWriter(stream);

        // read up to the " </>" that ends the query

        StringBuilder query = new StringBuilder();
        string line;
        do
        {
            if ((line = instr.ReadLine()) == null)
                return;
            query.Append(line).Append('\n');
        }
        while (!line.TrimEnd().EndsWith("</>"));

        string text = query.ToString().TrimEnd();
        List<string[]> records = new List<string[]>();
        string result;

        try
        {
            runQuery(text.Substring(0, text.Length - 3), records);
            result = "#0";
        }
        catch (QueryError e)
        {
            result = "#" + e.code + ":" + e.Message;
        }

        // one record a line, fields separated by tabs, an empty line, then the result code

        foreach (string[] record in records)
            outstr.Write(string.Join("\t", record) + "\n");
        outstr.Write("\n" + result + "\n");
        outstr.Flush();
    }

    void runQuery(string query, List<string[]> records)
    {
        tokens = tokenize(query);
        next = 0;

        string command = word().ToLower();
        if (command == "create")
        {
            expect("database");
            string name = word();
            if (next < tokens.Count)
                throw new QueryError(syntaxError, "syntax error");
            if (!databases.ContainsKey(name))
                databases[name] = new List<string[]>();
        }
        else if (command == "insert")
        {
            expect("into");
            string name = word();
            List<string[]> triples = patterns();
            foreach (string[] triple in triples)
                if (Array.Exists(triple, isVariable))
                    throw new QueryError(syntaxError, "a triple holds no variables");
            database(name).AddRange(triples);
        }
        else if (command == "select")
        {
            List<string> variables = new List<string>();
            while (next < tokens.Count && isVariable(tokens[next]))
                variables.Add(tokens[next++]);
            expect("from");
            string name = word();
            expect("where");
            List<string[]> where = patterns();
            if (variables.Count == 0 || !variables.TrueForAll(v => where.Exists(p => Array.IndexOf(p, v) >= 0)))
                throw new QueryError(syntaxError, "select names a variable that no pattern binds");

            // the selected variables, then one record per distinct row of their values

            List<string[]> triples = database(name);
            records.Add(variables.ToArray());
            HashSet<string> seen = new HashSet<string>();
            foreach (Dictionary<string, string> bindings in solve(triples, where))
            {
                string[] row = variables.ConvertAll(v => bindings[v]).ToArray();
                if (seen.Add(string.Join("\t", row)))
                    records.Add(row);
            }
        }
        else
            throw new QueryError(syntaxError, "unknown command " + command);
    }

    // every way to bind the variables so that all the patterns match triples

    static List<Dictionary<string, string>> solve(List<string[]> triples, List<string[]> where)
    {
        List<Dictionary<string, string>> solutions = new List<Dictionary<string, string>>();
        solutions.Add(new Dictionary<string, string>());

        foreach (string[] pattern in where)
        {
            List<Dictionary<string, string>> extended = new List<Dictionary<string, string>>();
            foreach (Dictionary<string, string> bindings in solutions)
            {
                foreach (string[] triple in triples)
                {
                    Dictionary<string, string> candidate = new Dictionary<string, string>(bindings);
                    bool matches = true;
                    for (int i = 0; i < 3 && matches; i++)
                    {
                        string bound;
                        if (!isVariable(pattern[i]))
                            matches = (pattern[i] == triple[i]);
                        else if (candidate.TryGetValue(pattern[i], out bound))
                            matches = (bound == triple[i]);
                        else
                            candidate[pattern[i]] = triple[i];
                    }
                    if (matches)
                        extended.Add(candidate);
                }
            }
            solutions = extended;
        }

        return solutions;
    }

    // (arc source target) triples up to the end of the query, the commas between them optional

    List<string[]> patterns()
    {
        List<string[]> list = new List<string[]>();
        do
        {
            if (list.Count > 0 && tokens[next] == ",")
                next++;
            expect("(");
            list.Add(new string[] { term(), term(), term() });
            expect(")");
        }
        while (next < tokens.Count);

        return list;
    }

    List<string[]> database(string name)
    {
        List<string[]> triples;
        if (!databases.TryGetValue(name, out triples))
            throw new QueryError(noDatabase, "database " + name + " does not exist");
        return triples;
    }

    void expect(string keyword)
    {
        if (next >= tokens.Count || string.Compare(tokens[next], keyword, true) != 0)
            throw new QueryError(syntaxError, "expected " + keyword);
        next++;
    }

    string term()
    {
        if (next >= tokens.Count || "(),".IndexOf(tokens[next]) >= 0)
            throw new QueryError(syntaxError, "expected a term");
        return tokens[next++];
    }

    string word()
    {
        if (next < tokens.Count && tokens[next].StartsWith("'"))
            throw new QueryError(syntaxError, "expected a name");
        return term();
    }

    static bool isVariable(string term)
    {
        return (term.Length > 1 && term[0] == '?');
    }

    // split a query into words, quoted strings and the marks ( ) ,

    static List<string> tokenize(string query)
    {
        List<string> list = new List<string>();
        int i = 0;

        while (i < query.Length)
        {
            int end = i + 1;
            if (char.IsWhiteSpace(query[i]))
            {
                i++;
                continue;
            }
            else if (query[i] == '\'')
            {
                end = query.IndexOf('\'', i + 1) + 1;
                if (end == 0)
                    throw new QueryError(syntaxError, "unterminated string");
            }
            else if ("(),".IndexOf(query[i]) < 0)
            {
                while (end < query.Length && !char.IsWhiteSpace(query[end]) && "(),'".IndexOf(query[end]) < 0)
                    end++;
            }
            list.Add(query.Substring(i, end - i));
            i = end;
        }

        return list;
    }

    class QueryError : Exception
    {
        public QueryError(int code_p, string message) : base(message)
        {
            code = code_p;
        }

        public int code;
    }

    const int syntaxError = -2;
    const int noDatabase = -5;

    TcpListener listener;
    Dictionary<string, List<string[]>> databases = new Dictionary<string, List<string[]>>();
    List<string> tokens;
    int next;
}
