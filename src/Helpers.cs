/*
 * Client helpers for dealer-code visibility, copying same-named properties, short random
 * identifiers and password scoring. The StockItem and StockItemSR checks copy their item into a
 * StockItemPP with MapProperties and then reuse the StockItemPP comparison, so one rule serves all
 * three. Each password pattern is compiled once and limited to 250 ms per match.
 */
using System.Buffers.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Website.Shared;

namespace Website.Client;

/// <summary>
/// General helper class
/// </summary>
public static class Helpers
{
    private static Regex passLength = new(@"^(?=.{8,}$).*", RegexOptions.Compiled, TimeSpan.FromMilliseconds(250));
    private static Regex passUpper = new(@"(?=.*[A-Z])", RegexOptions.Compiled, TimeSpan.FromMilliseconds(250));
    private static Regex passLower = new(@"(?=.*[a-z])", RegexOptions.Compiled, TimeSpan.FromMilliseconds(250));
    private static Regex passDigit = new(@"(?=.*[0-9])", RegexOptions.Compiled, TimeSpan.FromMilliseconds(250));
    private static Regex passSpecial = new(@"([^A-Za-z0-9])", RegexOptions.Compiled, TimeSpan.FromMilliseconds(250));

    /// <summary>
    /// Codes are comma-separated, upper-cased and trimmed, so account "ab, CD" matches item "cd". A
    /// null field means no codes.
    /// </summary>
    public static bool DealerCodeMatch(AccountInfo accountInfo, StockItemPP item)
    {
        var accountCodes = (accountInfo.DealerCode ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList().ConvertAll(i => i.ToUpper().Trim());
        var itemCodes = (item.DealerCode ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList().ConvertAll(i => i.ToUpper().Trim());

        // An item with no codes matches every account, including one with no codes.
        if (itemCodes.Count == 0)
        {
            return true;
        }

        bool match = false;
        foreach (var code in accountCodes)
        {
            if (itemCodes.Contains(code))
            {
                match = true;
                break;
            }
        }
        return match;
    }

    public static bool DealerCodeMatch(AccountInfo accountInfo, StockItem item)
    {
        // DealerCode carries over only if both types declare it with the same name and type.
        var pp = MapProperties<StockItem, StockItemPP>(item);
        return DealerCodeMatch(accountInfo, pp);
    }

    public static bool DealerCodeMatch(AccountInfo accountInfo, StockItemSR item)
    {
        var pp = MapProperties<StockItemSR, StockItemPP>(item);
        return DealerCodeMatch(accountInfo, pp);
    }

    /// <summary>
    /// Copies each public property of T whose name and type exactly match a public property of a
    /// new R. Every other property of R keeps the value its parameterless constructor set.
    /// </summary>
    public static R MapProperties<T, R>(T source) where R : new()
    {
        R destination = new();

        var sourceProps = typeof(T).GetProperties();
        var destProps = typeof(R).GetProperties().ToDictionary(i => i.Name);

        foreach (var i in sourceProps)
        {
            if (destProps.TryGetValue(i.Name, out var destProp))
            {
                if (i.PropertyType == destProp.PropertyType)
                {
                    destProp.SetValue(destination, i.GetValue(source));
                }
            }
        }

        return destination;
    }

    public static string Base64Guid()
    {
        Guid guid = Guid.NewGuid();
        Span<byte> buffer = stackalloc byte[16];

        Span<byte> writeBuffer = stackalloc byte[24];

        MemoryMarshal.TryWrite(buffer, ref guid);

        int bytesConsumed, bytesWritten;

        // The 16 Guid bytes encode to 24 Base64 characters ending in "==". The first 22 characters
        // (132 bits) already hold all 128 bits, so only those are kept, with '+' and '/' swapped
        // so the result uses only letters, digits, '_' and '-'.
        Base64.EncodeToUtf8(buffer, writeBuffer, out bytesConsumed, out bytesWritten);

        for (int i = 0; i < 22; i++)
        {
            byte newByte;
            switch (writeBuffer[i])
            {
                case 43: // + char
                    newByte = 95; //_
                    break;
                case 47: // / char
                    newByte = 45; //-
                    break;
                default:
                    newByte = writeBuffer[i];
                    break;
            }

            writeBuffer[i] = newByte;
        }

        return Encoding.UTF8.GetString(writeBuffer.Slice(0, 22));
    }

    /// <summary>
    /// Scores 0 to 5, one point each for 8 or more characters, an upper-case letter, a lower-case
    /// letter, a digit and a non-alphanumeric character; "Abcdefg1" scores 4.
    /// </summary>
    public static int PasswordStrength(string pass)
    {
        List<Regex> exprs = new List<Regex>();

        exprs.Add(passLength);
        exprs.Add(passUpper);
        exprs.Add(passLower);
        exprs.Add(passDigit);
        exprs.Add(passSpecial);

        int score = 0;

        foreach (var e in exprs)
        {
            if (e.IsMatch(pass))
            {
                score++;
            }
        }

        return score;
    }

    /// <summary>
    /// Gives "Model (Red, Large)" from the non-empty options in order, or just ModelName when all
    /// three are null or empty.
    /// </summary>
    public static string GetFriendlyName(StockItem item)
    {
        var options = new string[] { item.MatrixOption1, item.MatrixOption2, item.MatrixOption3 }.Where(i => !string.IsNullOrEmpty(i));

        if (options.Count() == 0)
        {
            return item.ModelName;
        }

        return $"{item.ModelName} ({string.Join(", ", options)})";
    }
}
