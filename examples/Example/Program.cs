// Does a COM client's part: Example SERVER SERVICE USER PASSWORD, for example
// mono Example.exe localhost:8733 KNmIdane ana secreto
using System;
using KNmIdaneBD;

class Program
{
    static int Main(string[] args)
    {
        // Needs four arguments; with fewer, reading the first missing one throws
        // IndexOutOfRangeException.
        var server = new KNmIdane();
        server.Set_Appserver(args[0], args[1]);

        object loginOut;
        string error;
        // Any nonzero status counts as refused, and error then holds the text to show.
        if (server.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error) != 0)
        {
            Console.WriteLine("Login refused: " + error);
            return 1;
        }
        Console.WriteLine("Logged in as " + ((object[])loginOut)[0]);

        int recsOut;
        // Params and OwnerData are passed by ref, so the call may replace them; OwnerData is
        // printed as it comes back.
        object parameters = 5, ownerData = "example";
        object records = server.AS_GetRecords("dspEmpleados", -1, out recsOut, 0, "select * from empleados", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + records + " (" + recsOut + " records, OwnerData " + ownerData + ")");

        object sqlOut;
        server.EjecutarSQL(new object[] { "select count(*) from empleados" }, out sqlOut, out error);
        Console.WriteLine("EjecutarSQL: " + string.Join(" | ", (object[])sqlOut));

        Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
        // Dispose closes the channel, so calls made on this object after it fail.
        server.Dispose();
        return 0;
    }
}
