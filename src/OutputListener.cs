using System;
using System.Diagnostics;

/// <summary>
/// Sends Trace and Debug output to the console; every overload writes straight to Console.
/// </summary>
public class OutputListener : DefaultTraceListener
{
    public override void Write(object obj)
    {
        Console.Write(obj);
    }

    /// <summary>
    /// Writes the strect represented and the message specified to the listener
    /// </summary>
    /// <param name="str"></param>
    public override void Write(string str)
    {
        Console.Write(str);
    }


    /// <summary>
    /// Writes the specified object to the listener.  
    /// </summary>
    /// <param name="str"></param>
    public override void Write(object obj, string str)
    {
        // The category is printed first, then a colon: obj 5 with category "load" prints "load:
        // 5".
        Console.Write(str + ": " + obj);
    }

    /// <summary>
    /// Writes the selected <paramref name="str2">str2</paramref> followed by the message selected
    /// as the source_identifier and the message to the listener.
    /// </summary>
    /// <param name="str1"></param>
    /// <param name="str2"></param>
    public override void Write(string str1, string str2)
    {
        // The second argument is the category, so it is printed before the message.
        Console.Write(str2 + ": " + str1);
    }

    public override void WriteLine(object obj)
    {
        Console.WriteLine(obj);
    }

    /// <summary>
    /// Writes the selected <paramref name="str">str</paramref> followed by a line terminator
    /// to the listener
    /// </summary>
    /// <param name="str"></param>

    public override void WriteLine(string str)
    {
        Console.WriteLine(str);
    }

    /// <summary>
    /// Writes the specified <paramref name="obj">obj</paramref> and the message followed by
    /// a line terminator to the listener
    /// </summary>
    /// <param name="str"></param>
    public override void WriteLine(object obj, string str)
    {
        Console.WriteLine(str + ": " + obj);
    }

    /// <summary>
    /// Writes the <paramref name="str2">str2</paramref> selected followed by the message selected
    /// as the source_identifier followed by the message and followed by a line terminator to the listener
    /// </summary>
    /// <param name="str1"></param>
    /// <param name="str2"></param>
    public override void WriteLine(string str1, string str2)
    {
        // Same layout as the two-string Write, followed by a line terminator.
        Console.WriteLine(str2 + ": " + str1);
    }

}
