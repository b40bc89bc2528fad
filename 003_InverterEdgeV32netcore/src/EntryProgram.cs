namespace InverterEdgeV32netcore
{
    internal class EntryProgram
    {
        static void Main(string[] args)
        {
            // Qualified because Program is nested in class InverterEdgeV32; args are ignored.
            InverterEdgeV32.Program.ThreadMain(14, 46);
        }
    }
}
