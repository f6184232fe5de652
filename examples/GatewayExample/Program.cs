/*
 * Logs in to the gateway named on the command line and stores two records under the provider
 * "Example". It then reads them back and prints them with their count and the server's date.
 */
using System;
using RemoteGateway;

// Arguments: host port user password
var client = new GatewayClient();
client.Set_Appserver(args[0], args[1]);
if (client.ProgramLogin(new object[] { args[2], args[3] }, out _, out string error) != 0)
{
    Console.WriteLine("Login failed: " + error);
    return;
}
object ownerData = "";
client.AS_ApplyUpdates("Example", "first record", 0, out _, ref ownerData);
client.AS_ApplyUpdates("Example", "second record", 0, out _, ref ownerData);
object param = DBNull.Value;
Console.WriteLine(client.AS_GetRecords("Example", -1, out int count, 0, "", ref param, ref ownerData));
Console.WriteLine(count + " records; server date " + client.BuscarFechaServidor());
client.Dispose();
