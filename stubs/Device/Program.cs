// The start: a stand-in of the phone (filled by its own issue).
System.Console.WriteLine("device");
