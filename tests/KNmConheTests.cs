/*
 * Runs xUnit tests of KNmConhe against an AppServer host opened on a free loopback port. xUnit
 * makes a new instance for each test, so every test gets a new host and a new KNmConhe, and
 * Dispose closes both. Most tests log in as ADMIN first, since the server faults other calls until
 * its session has a user. The server's database is a static field for the process, so its rows
 * outlive a test and a host restart.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using KNmConheBD;
using Xunit;

// Each job through KNmConhe as a client creates it, against the stand-in server opened in this process.
public class KNmConheTests : IDisposable
{
    private readonly string port;
    private ServiceHost host;
    private readonly KNmConhe conhe = new KNmConhe();

    public KNmConheTests()
    {
        // Binding to port 0 lets the system pick a free port; the listener is stopped only to free
        // that port for the host.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        listener.Stop();
        host = AppServer.Program.Open(int.Parse(port));
        conhe.Set_Appserver("localhost", port);
    }

    public void Dispose()
    {
        conhe.Dispose();
        host.Close();
    }

    /// <summary>
    /// Gives ProgramLogin's result, 0 for an accepted login and 1 for a refused one, with the user
    /// row in data or the reason in error.
    /// </summary>
    private int Login(KNmConhe client, string user, string password, out object data, out string error)
    {
        return client.ProgramLogin(new object[] { user, password }, out data, out error);
    }

    private object[] Login()
    {
        object data;
        string error;
        Assert.Equal(0, Login(conhe, "ADMIN", "ADMIN", out data, out error));
        return (object[])data;
    }

    /// <summary>
    /// The first element is the statement and the rest fill its ? marks in order; each row comes
    /// back as an object array, and a statement without columns gives a single affected-row count.
    /// </summary>
    private object[] Sql(KNmConhe client, params object[] sqlAndValues)
    {
        object rows;
        string error;
        Assert.Equal(0, client.EjecutarSQL(sqlAndValues, out rows, out error));
        return (object[])rows;
    }

    /// <summary>
    /// Closing the host ends every server session, and reopening on the same port keeps the
    /// client's address valid.
    /// </summary>
    private void RestartHost()
    {
        host.Close();
        host = AppServer.Program.Open(int.Parse(port));
    }

    /// <summary>
    /// Provider packets are XML bytes written with their schema, so ReadXml rebuilds the provider's
    /// table as the first one.
    /// </summary>
    private static DataTable Read(object packet)
    {
        DataSet data = new DataSet();
        data.ReadXml(new MemoryStream((byte[])packet));
        return data.Tables[0];
    }

    [Fact]
    public void ConnectsAndLogsIn()
    {
        Assert.Equal(new object[] { "ADMIN", "Administrador", "A" }, Login());
    }

    [Fact]
    public void RunsSqlWithParameters()
    {
        Login();
        Assert.Equal(new object[] { 1 }, Sql(conhe, "insert into empleados values (?, ?, ?)", 200, "Sara Diaz", "001"));
        Assert.Equal(new object[] { new object[] { "Sara Diaz" } }, Sql(conhe, "select nom_empl from empleados where cod_empl = ?", 200));
    }

    [Fact]
    public void GivesServerDate()
    {
        Assert.InRange(conhe.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void RecordsProgramExitWithUserAndCompany()
    {
        Login();
        // The server keeps user and company per session, so the exit row must carry ADMIN and 002.
        conhe.AsignaEmpresa(new object[] { "002" });
        conhe.ActualizarSalidas("NMSALIDA");
        Assert.Equal(new object[] { new object[] { "ADMIN", "002" } }, Sql(conhe, "select cod_usua, cod_empr from salidas where cod_prog = ?", "NMSALIDA"));
    }

    [Fact]
    public void GivesProgramPaths()
    {
        Login();
        object paths;
        conhe.BuscarPathProgramaArreglo(new object[] { "NMLIQUID", "NOEXISTE", "NMEMPLEA" }, "-p", "A", "ADMIN", out paths);
        // A program with no path gives an empty string in its place; found paths are joined by
        // spaces with the parameters, user type and user code.
        Assert.Equal(new object[] { @"C:\Kactus\NmLiquid.exe -p A ADMIN", "", @"C:\Kactus\NmEmplea.exe -p A ADMIN" }, paths);
    }

    [Fact]
    public void GeneratesRmt()
    {
        Login();
        int first = conhe.GenerarRMT(new object[] { "a", 1 });
        // Each number is the new row id, so consecutive calls differ by one: if first is 7, the
        // next is 8. The values are joined with |, giving a|1.
        Assert.Equal(first + 1, conhe.GenerarRMT(new object[] { "b" }));
        Assert.Equal(new object[] { new object[] { "ADMIN", "a|1" } }, Sql(conhe, "select cod_usua, datos from rmt where num_rmt = ?", first));
    }

    [Fact]
    public void GenericHandsBackValues()
    {
        Login();
        object data;
        Assert.Equal(2, conhe.Generic(new object[] { "x", 5 }, out data));
        Assert.Equal(new object[] { "x", 5 }, data);
    }

    [Fact]
    public void GivesProviderData()
    {
        Login();
        Assert.Contains("empleados", ((string)conhe.AS_GetProviderNames()).Split(','));
        int records;
        object parameters = new object[] { "002" }, ownerData = null;
        DataTable table = Read(conhe.AS_GetRecords("empleados", -1, out records, 0, "select * from empleados where cod_empr = ?", ref parameters, ref ownerData));
        Assert.Equal(1, records);
        Assert.Equal("Marta Ruiz", table.Rows[0]["nom_empl"]);
        Assert.Equal("cod_empl,nom_empl,cod_empr", conhe.AS_GetParams("empleados", ref ownerData));
        Assert.Equal("Luis Perez", Read(conhe.AS_RowRequest("empleados", 2, 0, ref ownerData)).Rows[0]["nom_empl"]);
        // Of keys 1, 3 and 99, matched against the first column, cod_empl, 99 has no row, so the
        // count is 2.
        Assert.Equal(2, conhe.AS_DataRequest("empleados", new object[] { 1, 3, 99 }));
    }

    [Fact]
    public void SavesEditsThroughProvider()
    {
        Login();
        Sql(conhe, "insert into empleados values (?, ?, ?)", 300, "Juan Mora", "002");
        int records, errors;
        object parameters = new object[] { 300 }, ownerData = null;
        DataSet data = Read(conhe.AS_GetRecords("empleados", -1, out records, 0, "select * from empleados where cod_empl = ?", ref parameters, ref ownerData)).DataSet;
        // AcceptChanges marks the loaded row unchanged, so GetChanges yields only the name edit,
        // as a DiffGram with its old and new values.
        data.AcceptChanges();
        data.Tables[0].Rows[0]["nom_empl"] = "Juan Mora Vera";
        MemoryStream delta = new MemoryStream();
        data.GetChanges().WriteXml(delta, XmlWriteMode.DiffGram);
        // No errors are expected, and the server's empty result arrives as DBNull.Value.
        Assert.Equal(DBNull.Value, conhe.AS_ApplyUpdates("empleados", delta.ToArray(), -1, out errors, ref ownerData));
        Assert.Equal(0, errors);
        Assert.Equal(new object[] { new object[] { "Juan Mora Vera" } }, Sql(conhe, "select nom_empl from empleados where cod_empl = ?", 300));
    }

    [Fact]
    public void ExecutesProviderCommand()
    {
        Login();
        object parameters = "001", ownerData = null;
        conhe.AS_Execute("empresas", "update empresas set nom_empr = nom_empr where cod_empr = ?", ref parameters, ref ownerData);
        // Params carries one value in and the affected-row count out: one company row.
        Assert.Equal(1, parameters);
    }

    [Fact]
    public void DisposeClosesChannel()
    {
        Login();
        conhe.Dispose();
        // After Dispose the next call is expected to throw COMException.
        Assert.Throws<COMException>(() => conhe.BuscarFechaServidor());
    }

    [Fact]
    public void RefusesWrongLogin()
    {
        object data;
        string error;
        Assert.Equal(1, Login(conhe, "ADMIN", "OTRA", out data, out error));
        Assert.Equal("Usuario o clave no válidos", error);
        host.Close();
        // With the host closed, even valid credentials are expected to give 1 rather than an
        // exception.
        Assert.Equal(1, Login(conhe, "ADMIN", "ADMIN", out data, out error));
    }

    [Fact]
    public void CallBeforeLoginGivesServerText()
    {
        Assert.Contains("Sesión no iniciada", Assert.Throws<COMException>(() => conhe.AS_GetProviderNames()).Message);
    }

    [Fact]
    public void SqlErrorGivesMessage()
    {
        Login();
        object rows;
        string error;
        Assert.Equal(1, conhe.EjecutarSQL(new object[] { "select * from noexiste" }, out rows, out error));
        Assert.Contains("noexiste", error);
    }

    [Fact]
    public void LogsInAgainWhenSessionDrops()
    {
        Login();
        // A second client logs in as a user that is deleted while its session is still open.
        KNmConhe other = new KNmConhe();
        other.Set_Appserver("localhost", port);
        Sql(conhe, "insert into usuarios values (?, ?, ?, ?)", "TEMPORAL", "CLAVE", "U", "Temporal");
        object data;
        string error;
        Assert.Equal(0, Login(other, "TEMPORAL", "CLAVE", out data, out error));
        Sql(conhe, "delete from usuarios where cod_usua = ?", "TEMPORAL");
        // The restart drops both sessions; the deleted user stays deleted because the database
        // outlives the host.
        RestartHost();

        int records;
        object parameters = new object[] { "" }, ownerData = null;
        // This call is expected to succeed without a new Login, so KNmConhe must log in again by
        // itself; [""] means no parameters, and an empty command reads the whole table.
        conhe.AS_GetRecords("empresas", -1, out records, 0, "", ref parameters, ref ownerData);
        Assert.True(records >= 2);
        RestartHost();
        Assert.Equal(new object[] { new object[] { "ADMIN" } }, Sql(conhe, "select cod_usua from usuarios where cod_usua = ?", "ADMIN"));
        // Logging other in again fails, and the refusal text becomes the COMException message.
        Assert.Equal("Usuario o clave no válidos", Assert.Throws<COMException>(() => Sql(other, "select 1")).Message);
        other.Dispose();
    }

    [Fact]
    public void HandlesDBNullArguments()
    {
        Login();
        object data;
        // A DBNull input is expected to reach the server as one empty string, so the count is 1.
        Assert.Equal(1, conhe.Generic(DBNull.Value, out data));
        Assert.Equal(new object[] { "" }, data);
        Assert.Equal(0, conhe.AS_DataRequest("empleados", DBNull.Value));
        int records;
        object parameters = DBNull.Value, ownerData = null;
        conhe.AS_GetRecords("empresas", -1, out records, 0, null, ref parameters, ref ownerData);
        Assert.Equal("", parameters);
        Assert.True(records >= 2);
    }

    [Fact]
    public void DisposeAbortsFaultedChannel()
    {
        Login();
        // Mono's WCF never faults a client channel by itself: the test faults the one behind KNmConhe's proxy
        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
        // Reflection reads KNmConhe's private com field, a transparent proxy whose real proxy
        // holds the WCF channel in its private channel field.
        object proxy = RemotingServices.GetRealProxy(typeof(KNmConhe).GetField("com", flags).GetValue(conhe));
        ICommunicationObject channel = (ICommunicationObject)proxy.GetType().GetField("channel", flags).GetValue(proxy);
        // Calling the protected Fault method puts the channel in the Faulted state.
        typeof(CommunicationObject).GetMethod("Fault", flags).Invoke(channel, null);
        conhe.Dispose();
        // Close throws on a faulted WCF channel; the test expects Dispose still to leave it
        // Closed, the state Abort ends in.
        Assert.Equal(CommunicationState.Closed, channel.State);
    }
}
