using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServerStandIn;
using KNmIdaneBD;
using Xunit;

/// <summary>
/// Calls KNmIdane as a COM client does, against the stand-in server hosted in this process on a
/// loopback port of each test's own.
/// </summary>
public class KNmIdaneTests : IDisposable
{
    readonly int port;
    ServiceHost host;
    /// <summary>
    /// xUnit creates a new instance for each test, so client, port and host are never shared
    /// between tests.
    /// </summary>
    readonly KNmIdane client = new KNmIdane();

    public KNmIdaneTests()
    {
        // Port 0 lets the OS pick a free port; the listener stops at once so AppServer.Open can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        host = AppServer.Open(port);
    }

    public void Dispose()
    {
        // Abort ends the host at once instead of waiting on open sessions as Close would.
        host.Abort();
    }

    int Login(string password)
    {
        object dataOut;
        string error;
        return client.ProgramLogin(new object[] { "ana", password }, out dataOut, out error);
    }

    KNmIdane LoggedIn()
    {
        client.Set_Appserver("localhost:" + port, "KNmIdane");
        Assert.Equal(0, Login("secreto"));
        return client;
    }

    void RestartServer()
    {
        // The new host holds fresh per-session instances, so the client's session and its
        // logged-in user are lost, as after a drop.
        host.Close();
        host = AppServer.Open(port);
    }

    [Fact]
    public void ProgramLogin_returns_the_status_the_output_and_the_error_text()
    {
        client.Set_Appserver("localhost:" + port, "KNmIdane");
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
        Assert.Equal("ana", ((object[])dataOut)[0]);
        Assert.IsType<DateTime>(((object[])dataOut)[1]);

        Assert.Equal(1, client.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
        Assert.Contains("password is empty", error);
    }

    [Fact]
    public void AS_GetRecords_wraps_Params_and_sends_a_null_CommandText_as_empty()
    {
        var server = LoggedIn();
        int recsOut;
        object parameters = 5, ownerData = "o";
        Assert.Equal("AS_GetRecords{\"dsp\", \"\", {5}} for ana@", server.AS_GetRecords("dsp", -1, out recsOut, 0, null, ref parameters, ref ownerData));
        Assert.Equal(1, recsOut);
        Assert.Equal("\"o\" -> -1/0", ownerData);
        Assert.Equal("", parameters);

        parameters = DBNull.Value;
        // DBNull as Params is expected to go out as one empty string.
        Assert.Equal("AS_GetRecords{\"dsp\", \"q\", {\"\"}} for ana@", server.AS_GetRecords("dsp", -1, out recsOut, 0, "q", ref parameters, ref ownerData));
    }

    [Fact]
    public void AS_ApplyUpdates_sends_the_Delta_and_returns_DBNull_for_no_errors()
    {
        int errorCount;
        object ownerData = null;
        Assert.Same(DBNull.Value, LoggedIn().AS_ApplyUpdates("dsp", new byte[] { 1, 2 }, 0, out errorCount, ref ownerData));
        Assert.Equal(0, errorCount);
        Assert.Equal("AS_ApplyUpdates{\"dsp\", bytes:01-02, 0} for ana@", ownerData);
    }

    [Fact]
    public void AS_DataRequest_sends_DBNull_as_one_empty_string()
    {
        Assert.Equal("AS_DataRequest{\"dsp\", {\"\"}} for ana@", LoggedIn().AS_DataRequest("dsp", DBNull.Value));
    }

    [Fact]
    public void AS_GetProviderNames_lists_the_providers_the_session_used()
    {
        var server = LoggedIn();
        server.AS_DataRequest("dspA", new object[] { 1 });
        server.AS_DataRequest("dspB", new object[] { 2 });
        Assert.Equal("dspA;dspB", server.AS_GetProviderNames());
    }

    [Fact]
    public void AS_GetParams_and_AS_RowRequest_answer_from_their_input()
    {
        var server = LoggedIn();
        object ownerData = 7;
        Assert.Equal("AS_GetParams{\"dsp\", 7} for ana@", server.AS_GetParams("dsp", ref ownerData));
        // AS_GetParams leaves OwnerData at 7, so AS_RowRequest gives 7 followed by its RequestType
        // 3.
        Assert.Equal("AS_RowRequest{\"dsp\", \"row\", 3} for ana@", server.AS_RowRequest("dsp", "row", 3, ref ownerData));
        Assert.Equal("7 -> 3", ownerData);
    }

    [Fact]
    public void AS_Execute_replaces_Params_and_OwnerData_with_the_servers()
    {
        object parameters = 9, ownerData = "o";
        LoggedIn().AS_Execute("dsp", "delete", ref parameters, ref ownerData);
        Assert.Equal("AS_Execute{\"dsp\", \"delete\", 9} for ana@", parameters);
        Assert.Equal("\"o\" -> executed", ownerData);
    }

    [Fact]
    public void Generic_sends_DBNull_as_one_empty_string()
    {
        object dataOut;
        // DBNull goes out as a one-element array: the count is 1, and the whole array is described
        // once more inside braces.
        Assert.Equal(1, LoggedIn().Generic(DBNull.Value, out dataOut));
        Assert.Equal("Generic{{\"\"}} for ana@", ((object[])dataOut)[0]);
    }

    [Fact]
    public void BuscarFechaServidor_returns_the_servers_clock()
    {
        Assert.InRange(LoggedIn().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void ActualizarSalidas_sends_the_program_code()
    {
        var server = LoggedIn();
        server.ActualizarSalidas("NM01");
        Assert.Contains("program code is empty", Assert.Throws<COMException>(() => server.ActualizarSalidas("")).Message);
    }

    [Fact]
    public void BuscarPathProgramaArreglo_gives_a_path_for_each_program()
    {
        var server = LoggedIn();
        server.AsignaEmpresa(new object[] { "E1" });
        object dataOut;
        server.BuscarPathProgramaArreglo(new object[] { "NM01", "NM02" }, "p=1", "A", "U7", out dataOut);
        // Each path is /company/user type/user code/program?params.
        Assert.Equal(new object[] { "/E1/A/U7/NM01?p=1", "/E1/A/U7/NM02?p=1" }, dataOut);
    }

    [Fact]
    public void GenerarRMT_sends_its_input()
    {
        Assert.Equal(3, LoggedIn().GenerarRMT(new object[] { "a", "b", "c" }));
    }

    [Fact]
    public void EjecutarSQL_answers_with_the_SQL_the_user_and_the_company_from_AsignaEmpresa()
    {
        var server = LoggedIn();
        server.AsignaEmpresa(new object[] { "E1" });
        object dataOut;
        string error;
        Assert.Equal(0, server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error));
        Assert.Equal(new object[] { "select 1", "ana", "E1" }, dataOut);
        Assert.Equal("", error);
    }

    [Fact]
    public void A_dropped_session_is_reconnected_and_logged_in_again_and_timed_out_changes_are_not_sent_twice()
    {
        // Under Mono the first call after a drop times out: AS_GetRecords reads again, while
        // AS_ApplyUpdates and EjecutarSQL report the timeout and leave the session logged in.
        var server = LoggedIn();
        int count;
        object parameters = 1, ownerData = null;
        RestartServer();
        // The new session has no user, so Answer would refuse this read unless the client
        // reconnects and logs in again; the company is not restored.
        Assert.Equal("AS_GetRecords{\"dsp\", \"\", {1}} for ana@", server.AS_GetRecords("dsp", -1, out count, 0, "", ref parameters, ref ownerData));

        RestartServer();
        Assert.Contains("inactividad", Assert.Throws<COMException>(() => server.AS_ApplyUpdates("dsp", "d", 0, out count, ref ownerData)).Message);
        Assert.Same(DBNull.Value, server.AS_ApplyUpdates("dsp", "d", 0, out count, ref ownerData));
        Assert.Equal("AS_ApplyUpdates{\"dsp\", \"d\", 0} for ana@", ownerData);

        RestartServer();
        object dataOut;
        string error;
        Assert.Contains("inactividad", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error)).Message);
        server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error);
        // The company is null because the new server session never received AsignaEmpresa.
        Assert.Equal(new object[] { "select 1", "ana", null }, dataOut);
    }

    [Fact]
    public void A_failed_login_again_after_a_drop_gives_the_servers_error_text()
    {
        var server = LoggedIn();
        // The test expects the automatic login after the drop to reuse these last credentials,
        // with their empty password, so the server's refusal text reaches the caller.
        Assert.Equal(1, Login(""));
        RestartServer();
        object dataOut;
        string error;
        Assert.Contains("password is empty", Assert.Throws<COMException>(() => server.EjecutarSQL(new object[] { "select 1" }, out dataOut, out error)).Message);
    }

    [Fact]
    public void Dispose_closes_the_channel()
    {
        var server = LoggedIn();
        server.Dispose();
        // BuscarFechaServidor needs no login, so the failure comes from the channel that Dispose
        // closed.
        Assert.Throws<COMException>(() => server.BuscarFechaServidor());
    }

    [Fact]
    public void Server_faults_come_back_as_COMException_with_the_faults_message()
    {
        var server = LoggedIn();
        object parameters = 1, ownerData = null;
        Assert.Equal("The command text is empty", Assert.Throws<COMException>(() => server.AS_Execute("dsp", "", ref parameters, ref ownerData)).Message);
        Assert.Equal("The provider name is empty", Assert.Throws<COMException>(() => server.AS_DataRequest("", new object[] { 1 })).Message);
        Assert.Equal("The company is empty", Assert.Throws<COMException>(() => server.AsignaEmpresa(new object[] { "" })).Message);
    }

    [Fact]
    public void Calls_before_login_or_before_Set_Appserver_give_COMException()
    {
        object dataOut;
        // Without Set_Appserver there is no channel yet, and that too is expected to give a
        // COMException.
        Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut));
        client.Set_Appserver("localhost:" + port, "KNmIdane");
        Assert.Contains("not logged in", Assert.Throws<COMException>(() => client.Generic(new object[] { 1 }, out dataOut)).Message);
    }

    [Fact]
    public void Calls_that_do_not_retry_give_the_inactivity_message_after_a_drop()
    {
        var server = LoggedIn();
        RestartServer();
        // Unlike AS_GetRecords, this call is expected to report the timeout rather than reconnect.
        Assert.Contains("inactividad", Assert.Throws<COMException>(() => server.AS_GetProviderNames()).Message);
    }
}
