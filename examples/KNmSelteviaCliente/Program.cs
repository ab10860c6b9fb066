// Does the part of the Delphi/Midas client: creates KNmSeltevia, connects, logs in and makes two calls.
// Use: KNmSelteviaCliente.exe HOST PORT USER [ITEM...]
using System;
using System.Linq;
using KNmSelteviaBD;

class Program
{
    static void Main(string[] args)
    {
        var seltevia = new KNmSeltevia();
        // Too few arguments throw IndexOutOfRangeException here, before any connection is made.
        seltevia.Set_Appserver(args[0], args[1]);
        object datosLogin;
        string error;
        int codigo = seltevia.ProgramLogin(new object[] { args[2] }, out datosLogin, out error);
        Console.WriteLine("ProgramLogin: " + codigo + " " + error);
        if (codigo == 0)
        {
            Console.WriteLine("BuscarFechaServidor: " + seltevia.BuscarFechaServidor());
            object salida;
            // Arguments after USER are sent as strings; with no ITEM the array is empty.
            codigo = seltevia.Generic(args.Skip(3).Cast<object>().ToArray(), out salida);
            Console.WriteLine("Generic: " + codigo + " " + string.Join(" ", (object[]) salida));
        }
        seltevia.Dispose();
    }
}
