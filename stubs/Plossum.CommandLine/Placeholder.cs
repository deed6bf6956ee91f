namespace Plossum.CommandLine { }
