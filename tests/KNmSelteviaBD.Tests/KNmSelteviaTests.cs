/*
 * Runs xUnit tests of KNmSeltevia against the KNmSelteviaServicio host, opened in the same process
 * on a free loopback port that each test instance picks for itself. Most tests log in first,
 * because the server rejects every call but ProgramLogin without a session. Restarting the host
 * drops that session while the static provider records stay, and the reconnection tests rely on
 * this. Provider names carry a fresh Guid because those records are shared by every session in the
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KNmSelteviaBD;
using KNmSelteviaWCF;
using Midas;
using Xunit;

// Each test drives a real KNmSeltevia, as the COM client does, against the stand-in
// application server hosted in-process on a free loopback port.
public class KNmSelteviaTests : IDisposable
{
    /// <summary>
    /// Generic must report this text after a restart, because it does not reconnect the way
    /// AS_GetRecords does.
    /// </summary>
    const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
    readonly int puerto;
    ServiceHost host;
    readonly KNmSeltevia seltevia = new KNmSeltevia();

    public KNmSelteviaTests()
    {
        // Port 0 lets the system choose a free port. The listener is stopped at once so that
        // Programa.Abrir can take that port.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        puerto = ((IPEndPoint) libre.LocalEndpoint).Port;
        libre.Stop();
        host = Programa.Abrir(puerto);
        seltevia.Set_Appserver("127.0.0.1", puerto.ToString());
    }

    public void Dispose()
    {
        seltevia.Dispose();
        host.Close();
    }

    /// <summary>
    /// The server returns pDataIN as pDataOUT, so datos comes back as { usuario, "clave" }.
    /// </summary>
    int Login(string usuario, out object datos, out string error)
    {
        return seltevia.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
    }

    void Login()
    {
        object datos;
        string error;
        Assert.Equal(0, Login("ana", out datos, out error));
    }

    [Fact]
    public void ProgramLogin_DevuelveCeroYLosDatos_YSinUsuarioUnoConElError()
    {
        object datos;
        string error;
        // An empty user fails the server's check on the first item, which gives 1 and its message.
        Assert.Equal(1, Login("", out datos, out error));
        Assert.Equal("El usuario es obligatorio", error);
        Assert.Equal(0, Login("ana", out datos, out error));
        Assert.Equal("", error);
        Assert.Equal(new object[] { "ana", "clave" }, (object[]) datos);
    }

    [Fact]
    public void DatosMidas_SeGuardanYSeLeenPorIAppServer()
    {
        Login();
        IAppServer servidor = seltevia;
        // The name must be unique because the server's dictionary is static and other tests fill
        // it too.
        string proveedor = "prv" + Guid.NewGuid().ToString("N");
        int errores;
        object dueño = "dueño";
        // The server returns null here, yet the call must give DBNull.Value. The two-item delta is
        // stored as two rows.
        Assert.Equal(DBNull.Value, servidor.AS_ApplyUpdates(proveedor, new object[] { "fila1", 2 }, 0, out errores, ref dueño));
        Assert.Equal(0, errores);

        int leidos;
        object parametros = DBNull.Value;
        // Count -1 skips the server's Take, so every row comes back: 2 stored, 2 read. The DBNull
        // sent as Params must come back as an empty string.
        var filas = servidor.AS_GetRecords(proveedor, -1, out leidos, 0, null, ref parametros, ref dueño);
        Assert.Equal(new object[] { "fila1", 2 }, (object[]) filas);
        Assert.Equal(2, leidos);
        Assert.Equal("", parametros);
        Assert.Contains(proveedor, ((string) servidor.AS_GetProviderNames()).Split(','));

        // AS_DataRequest returns its data unchanged, so DBNull shows up as { "" }.
        Assert.Equal(new object[] { "" }, (object[]) servidor.AS_DataRequest(proveedor, DBNull.Value));
    }

    [Fact]
    public void Generic_DevuelveLosItems_YDBNullSeEnviaComoUnTextoVacio()
    {
        Login();
        object salida;
        // Generic returns the item count. Here that is 2, and below DBNull becomes { "" }, which
        // gives 1.
        Assert.Equal(2, seltevia.Generic(new object[] { "a", 7 }, out salida));
        Assert.Equal(new object[] { "a", 7 }, (object[]) salida);
        Assert.Equal(1, seltevia.Generic(DBNull.Value, out salida));
        Assert.Equal(new object[] { "" }, (object[]) salida);
    }

    [Fact]
    public void EjecutarSQL_DevuelveElCodigoYLosDatosDelServidor()
    {
        Login();
        object salida;
        string error;
        Assert.Equal(0, seltevia.EjecutarSQL(new object[] { "SELECT 1" }, out salida, out error));
        Assert.Equal(new object[] { "SELECT 1" }, (object[]) salida);
        Assert.Equal("", error);
    }

    [Fact]
    public void LlamadasDePrograma_LleganAlServidor()
    {
        Login();
        Assert.True(Math.Abs((seltevia.BuscarFechaServidor() - DateTime.Now).TotalMinutes) < 1);
        object rutas;
        seltevia.BuscarPathProgramaArreglo(new object[] { "PRG1", "PRG2" }, "p", "T", "U", out rutas);
        Assert.Equal(new object[] { "PRG1", "PRG2" }, (object[]) rutas);
        Assert.Equal(3, seltevia.GenerarRMT(new object[] { 1, 2, 3 }));
        seltevia.ActualizarSalidas("PRG1");
        seltevia.AsignaEmpresa(new object[] { "EMP" });
    }

    /// <summary>
    /// Closing the host ends every session, so the new host on the same port has no login, while
    /// the static records survive.
    /// </summary>
    void ReiniciarServidor()
    {
        host.Close();
        host = Programa.Abrir(puerto);
    }

    // Mono da la conexion perdida como tiempo agotado, y tras un tiempo agotado EjecutarSQL no se
    // reenvia: su reconexion se prueba en TiempoAgotado_.
    [Fact]
    public void ConexionPerdida_GetRecordsReconectaConElMismoLogin_GenericNo()
    {
        Login();
        ReiniciarServidor();
        object salida;
        int leidos;
        object parametros = "p", dueño = null;
        // This succeeds only if the client reconnected and logged in again, because a new session
        // rejects calls without a login. The unknown provider gives an empty array and 0 rows.
        Assert.IsType<object[]>(seltevia.AS_GetRecords("prv" + Guid.NewGuid().ToString("N"), -1, out leidos, 0, "", ref parametros, ref dueño));
        Assert.Equal(0, leidos);

        ReiniciarServidor();
        // After the second restart Generic does not reconnect and reports the inactivity message
        // instead.
        var ex = Assert.Throws<COMException>(() => seltevia.Generic(new object[] { "a" }, out salida));
        Assert.Contains(Inactividad, ex.Message);
    }

    // Guarda lo que el servidor escribe de cada llamada, antes de atenderla, y demora 2 s
    // las llamadas a 'operacion': más que el tiempo de 1 s que la prueba da al canal.
    class Registro : StringWriter
    {
        public string operacion;
        /// <summary>
        /// The server writes each call here before it checks the session. The 2 s sleep holds the
        /// server past the client's timeout.
        /// </summary>
        public override void WriteLine(string valor)
        {
            base.WriteLine(valor);
            if (valor.StartsWith(operacion + "(")) Thread.Sleep(2000);
        }
        public override Encoding Encoding { get { return Encoding.UTF8; } }
    }

    [Fact]
    public void TiempoAgotado_ApplyUpdatesYEjecutarSQLSeReconectanSinReenviarse()
    {
        Login();
        var registro = new Registro();
        var consola = Console.Out;
        Console.SetOut(registro);
        try
        {
            foreach (var operacion in new[] { "AS_ApplyUpdates", "EjecutarSQL" })
            {
                registro.operacion = operacion;
                // The channel is read again on each pass, since a failed call can leave a new
                // channel in the field. The 1 s timeout is shorter than the 2 s delay, so the call
                // throws.
                var canal = (IContextChannel) typeof(KNmSeltevia).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(seltevia);
                canal.OperationTimeout = TimeSpan.FromSeconds(1);
                Assert.Throws<COMException>(() =>
                {
                    int errores;
                    object dueño = null, salida;
                    string error;
                    if (operacion == "EjecutarSQL") seltevia.EjecutarSQL(new object[] { "INSERT" }, out salida, out error);
                    else seltevia.AS_ApplyUpdates("prv" + Guid.NewGuid().ToString("N"), new object[] { "fila" }, 0, out errores, ref dueño);
                });
                // Waiting lets the delayed call finish, so a resent call would already be logged.
                // Exactly one matching line means it was sent once.
                Thread.Sleep(2500);
                Assert.Equal(1, registro.ToString().Split('\n').Count(linea => linea.StartsWith(operacion + "(")));
            }
            // Se reconecto con el mismo login: la llamada siguiente llega.
            registro.operacion = "";
            object datos;
            string texto;
            Assert.Equal(0, seltevia.EjecutarSQL(new object[] { "SELECT 1" }, out datos, out texto));
            Assert.Equal(new object[] { "SELECT 1" }, (object[]) datos);
        }
        finally
        {
            // Console.Out is shared by the whole process, so it is restored even when an assertion
            // fails.
            Console.SetOut(consola);
        }
    }

    [Fact]
    public void FallaDelServidor_LlegaComoCOMExceptionConSuRazon()
    {
        // Without a login the server throws its FaultException, and its text must arrive unchanged
        // as the COMException message.
        object salida;
        var ex = Assert.Throws<COMException>(() => seltevia.Generic(new object[] { "a" }, out salida));
        Assert.Equal("Sesión no iniciada", ex.Message);
    }

    [Fact]
    public void Dispose_CierraElCanal()
    {
        Login();
        seltevia.Dispose();
        // After Dispose the channel is closed, so a later call must fail as a COMException.
        Assert.Throws<COMException>(() => seltevia.BuscarFechaServidor());
    }
}
