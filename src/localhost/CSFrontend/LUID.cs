/*
 * Builds an identifier string from the current clock ticks and a process-wide counter, both
 * written as lowercase hex, and returns it from ToString.
 */
using System;

class LUID
{
    public LUID()
    {
        long ticks = DateTime.Now.Ticks;
        // The 8 tick bytes and 4 counter bytes give 24 hex characters, each byte written low
        // nibble first, so the byte 0xAB becomes "ba".
        luid = convertToHex(BitConverter.GetBytes(ticks)) + convertToHex(BitConverter.GetBytes(index));
        index++;
    }

    public override string ToString()
    {
        return luid;
    }

    static string convertToHex(byte[] bytes)
    {
        string hex = "";

        foreach (byte b in bytes)
        {
            hex += hexDigit((byte)(b & 0xf));
            hex += hexDigit((byte)((b & 0xf0) >> 4));
        }

        return hex;
    }

    static char hexDigit(byte b)
    {
        if (b < 10)
            return (char)(b + 48);
        else if (b < 16)
            return (char)(b - 10 + 97);
        else
            return '_';
    }

    /// <summary>
    /// Starts at a random value and goes up by one per instance, so LUIDs made within the same tick
    /// still get different counter parts.
    /// </summary>
    static int index = new Random().Next();
    string luid;
}
