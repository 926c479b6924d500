/*
 * Drives KNmTipno against the server process that Server runs, covering login, provider data,
 * echoing server calls, reconnection and error reporting. Provider data lives in that process
 * across sessions. Each test therefore writes to a provider name of its own. Tests that restart
 * the server start a Server of their own, so the shared process keeps its data. Calls that return
 * nothing are checked through the lines the server prints.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmTipnoBD.Tests
{
    /// <summary>
    /// xUnit builds one Server for the whole class, so every test here talks to the same process
    /// and sees providers added by the others.
    /// </summary>
    public class KNmTipnoTests : IClassFixture<Server>
    {
        /// <summary>
        /// This is the tail of the message KNmTipno gives once the server has lost its session.
        /// </summary>
        private const string IdleMessage = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        private readonly Server server;

        public KNmTipnoTests(Server server)
        {
            this.server = server;
        }

        /// <summary>What the COM client does first: Set_Appserver, then ProgramLogin.</summary>
        private static KNmTipno Connect(Server server)
        {
            var tipno = new KNmTipno();
            tipno.Set_Appserver("localhost", server.Port);
            object dataOut;
            string error;
            // Every test that connects stops here if login does not return 0.
            Assert.Equal(0, tipno.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
            return tipno;
        }

        private static void Apply(KNmTipno tipno, string provider, params string[] records)
        {
            object ownerData = null;
            int errorCount;
            foreach (string record in records)
                tipno.AS_ApplyUpdates(provider, record, 0, out errorCount, ref ownerData);
        }

        /// <summary>
        /// Sends CommandText as null and Options as 0. Only Count and the parameters vary between
        /// calls.
        /// </summary>
        private static object GetRecords(KNmTipno tipno, string provider, int count, out int recsOut, ref object parameters)
        {
            object ownerData = null;
            return tipno.AS_GetRecords(provider, count, out recsOut, 0, null, ref parameters, ref ownerData);
        }

        [Fact]
        public void ProgramLogin_ReturnsTheUserOrRefusesAnEmptyPassword()
        {
            using (var tipno = new KNmTipno())
            {
                tipno.Set_Appserver("localhost", server.Port);
                object dataOut;
                string error;
                // The server refuses an empty password with 1 and its own text. The same object
                // can still log in afterwards.
                Assert.Equal(1, tipno.ProgramLogin(new object[] { "ana", "" }, out dataOut, out error));
                Assert.Equal("Usuario o clave no válidos", error);
                Assert.Equal(0, tipno.ProgramLogin(new object[] { "ana", "secreto" }, out dataOut, out error));
                Assert.Equal(new object[] { "ana" }, dataOut);
            }
        }

        [Fact]
        public void ApplyUpdatesAndExecute_SaveData()
        {
            using (var tipno = Connect(server))
            {
                object ownerData = null;
                int errorCount;
                // The server returns null from AS_ApplyUpdates, but the result that reaches the
                // client is DBNull.Value.
                Assert.Equal(DBNull.Value, tipno.AS_ApplyUpdates("dspGuardar", "01 Quincenal", 0, out errorCount, ref ownerData));
                Assert.Equal(0, errorCount);
                Assert.Equal(DBNull.Value, tipno.AS_ApplyUpdates("dspGuardar", "02 Mensual", 0, out errorCount, ref ownerData));
                object parameters = "fecha=2026-12-13";
                // AS_Execute stores the parameters on the provider, and AS_GetParams reads them
                // back unchanged.
                tipno.AS_Execute("dspGuardar", "UPDATE", ref parameters, ref ownerData);
                Assert.Equal("fecha=2026-12-13", tipno.AS_GetParams("dspGuardar", ref ownerData));
                object none = DBNull.Value;
                int recsOut;
                // Records come back in the order they were applied, joined by a newline.
                Assert.Equal("01 Quincenal\n02 Mensual", GetRecords(tipno, "dspGuardar", -1, out recsOut, ref none));
            }
        }

        [Fact]
        public void GetRecordsAndRequests_ReadWhatWasSaved()
        {
            using (var tipno = Connect(server))
            {
                Apply(tipno, "dspLeer", "r1", "r2", "r3");
                // Only Contains is checked, since the shared server also holds the other tests'
                // providers.
                Assert.Contains("dspLeer", ((string)tipno.AS_GetProviderNames()).Split('\n'));
                object parameters = DBNull.Value;
                int recsOut;
                Assert.Equal("r1\nr2\nr3", GetRecords(tipno, "dspLeer", -1, out recsOut, ref parameters));
                Assert.Equal(3, recsOut);
                // Count 2 takes the first two of r1, r2 and r3, so recsOut is 2.
                Assert.Equal("r1\nr2", GetRecords(tipno, "dspLeer", 2, out recsOut, ref parameters));
                Assert.Equal(2, recsOut);
                object ownerData = null;
                // RowRequest returns the stored record equal to the row's text, or null when none
                // matches, as for r9.
                Assert.Equal("r2", tipno.AS_RowRequest("dspLeer", "r2", 0, ref ownerData));
                Assert.Null(tipno.AS_RowRequest("dspLeer", "r9", 0, ref ownerData));
                // DataRequest only checks that the provider exists and returns the data joined by
                // newlines.
                Assert.Equal("a\nb", tipno.AS_DataRequest("dspLeer", new object[] { "a", "b" }));
            }
        }

        [Fact]
        public void ServerCalls_ReturnWhatTheServerComputed()
        {
            using (var tipno = Connect(server))
            {
                // The margin of one second on each side covers the time between the call and the
                // checks.
                DateTime before = DateTime.Now.AddSeconds(-1);
                Assert.InRange(tipno.BuscarFechaServidor(), before, DateTime.Now.AddSeconds(1));
                object dataOut;
                string error;
                Assert.Equal(0, tipno.Generic(new object[] { "NM", 7 }, out dataOut));
                Assert.Equal(new object[] { "NM", 7 }, dataOut);
                Assert.Equal(0, tipno.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out error));
                Assert.Equal(new object[] { "SELECT 1" }, dataOut);
                Assert.Equal("", error);
                // GenerarRMT returns the number of elements sent, here 3.
                Assert.Equal(3, tipno.GenerarRMT(new object[] { 1, 2, 3 }));
                tipno.BuscarPathProgramaArreglo(new object[] { "NM001" }, "", "A", "ana", out dataOut);
                Assert.Equal(new object[] { "NM001" }, dataOut);
                tipno.AsignaEmpresa(new object[] { "01" });
                tipno.ActualizarSalidas("NM001");
                // ActualizarSalidas returns nothing, so the test waits for the server's printed
                // line: the operation, the logged-in user in brackets and the quoted argument.
                server.Printed("ActualizarSalidas [ana] \"NM001\"");
            }
        }

        [Fact]
        public void ApplyUpdates_AfterALostConnection_ReconnectsLogsInAgainAndApplies()
        {
            // This test uses its own server, because a restart would wipe the shared one's data.
            using (var own = new Server())
            using (var tipno = Connect(own))
            {
                // The new process has no sessions and no providers, so the connection KNmTipno
                // holds is no longer valid.
                own.Restart();
                object ownerData = null;
                int errorCount;
                // AS_ApplyUpdates is expected to reconnect, log in again and succeed. The record
                // then exists on the new process.
                Assert.Equal(DBNull.Value, tipno.AS_ApplyUpdates("dspOtraVez", "r1", 0, out errorCount, ref ownerData));
                object parameters = DBNull.Value;
                int recsOut;
                Assert.Equal("r1", GetRecords(tipno, "dspOtraVez", -1, out recsOut, ref parameters));
                Assert.Equal(1, recsOut);
            }
        }

        [Fact]
        public void Generic_AfterALostConnection_ReportsTheIdleTimeAndDoesNotReconnect()
        {
            using (var own = new Server())
            using (var tipno = Connect(own))
            {
                own.Restart();
                object dataOut;
                // Generic, unlike AS_ApplyUpdates, does not reconnect and throws instead.
                var ex = Assert.Throws<COMException>(() => tipno.Generic(new object[] { "NM" }, out dataOut));
                Assert.EndsWith(IdleMessage, ex.Message);
            }
        }

        [Fact]
        public void ServerFaults_ReachTheClientAsComExceptionsWithTheServerText()
        {
            object parameters = DBNull.Value;
            int recsOut;
            using (var tipno = Connect(server))
            {
                // The server's fault text becomes the whole COMException message.
                var ex = Assert.Throws<COMException>(() => GetRecords(tipno, "dspNadie", -1, out recsOut, ref parameters));
                Assert.Equal("Proveedor desconocido: dspNadie", ex.Message);
            }
            using (var tipno = new KNmTipno())
            {
                tipno.Set_Appserver("localhost", server.Port);
                // A session that never logged in is refused by the server.
                var ex = Assert.Throws<COMException>(() => tipno.AS_GetProviderNames());
                Assert.Equal("Sesión no iniciada", ex.Message);
            }
        }

        [Fact]
        public void Dispose_EndsTheSession()
        {
            // Not in a using block, because the object is disposed before the last call, which
            // must then throw.
            var tipno = Connect(server);
            tipno.Dispose();
            Assert.Throws<COMException>(() => tipno.AS_GetProviderNames());
        }

        [Fact]
        public void DbNullArguments_AreSentAsOneEmptyString()
        {
            using (var tipno = Connect(server))
            {
                Apply(tipno, "dspNulo", "r1");
                object parameters = DBNull.Value;
                int recsOut;
                // DBNull parameters are sent as an array of one empty string. The parameters come
                // back as an empty string.
                GetRecords(tipno, "dspNulo", -1, out recsOut, ref parameters);
                Assert.Equal("", parameters);
                server.Printed("AS_GetRecords [ana] \"dspNulo\" -1 0 \"\" {\"\"}");
                parameters = new object[] { "x" };
                // An array is sent as it is, yet the parameters still come back as an empty
                // string.
                GetRecords(tipno, "dspNulo", -1, out recsOut, ref parameters);
                Assert.Equal("", parameters);
                server.Printed("AS_GetRecords [ana] \"dspNulo\" -1 0 \"\" {\"x\"}");
                // DBNull data is also sent as one empty string, which the server joins to "".
                Assert.Equal("", tipno.AS_DataRequest("dspNulo", DBNull.Value));
                server.Printed("AS_DataRequest [ana] \"dspNulo\" {\"\"}");
                object dataOut;
                Assert.Equal(0, tipno.Generic(DBNull.Value, out dataOut));
                Assert.Equal(new object[] { "" }, dataOut);
            }
        }
    }
}
