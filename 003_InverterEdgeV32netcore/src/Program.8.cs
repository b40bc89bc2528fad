using InverterEdgeV32;

namespace InverterEdgeV32netcore
{
    internal class Program
    {
        static void Main(string[] args)
        {
            // Fully qualified because this class is also named Program; args are ignored.
            InverterEdgeV32.Program.ThreadMain(14, 46);
        }
    }
}
