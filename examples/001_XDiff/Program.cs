using System;
using System.Xml;
using Agilent.CommandExpert.Common.XDiff;

// Prints the XDiff script that turns the first XML file into the second.
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: XDiffExample start.xml end.xml");
            return 2;
        }
        XmlDocument start = new XmlDocument(), end = new XmlDocument();
        start.Load(args[0]);
        end.Load(args[1]);
        XDiff.WriteActions(Console.OpenStandardOutput(), XDiff.Diff(start, end, new XDiffCustomization()));
        Console.WriteLine();
        return 0;
    }
}
