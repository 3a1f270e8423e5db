/*
 * Connects the plug-in to HomeSeer and keeps the process alive. The server= and instance=
 * arguments pick the host and instance, and two clients on port 10400 bind the HSPI object, one
 * for the application API and one for callbacks. Their proxies go onto the ImperiHomeApp singleton
 * before the plug-in registers. It then polls every 100 ms until the app asks to shut down or the
 * HomeSeer connection drops, and disconnects both clients.
 */
using System;
using System.Threading;
using HomeSeerAPI;
using HSCF.Communication.Scs.Communication;
using HSCF.Communication.Scs.Communication.EndPoints.Tcp;
using HSCF.Communication.ScsServices.Client;

namespace HSPI_ImperiHome
{
    class Program
    {
        private const int HS_PORT = 10400;

        public static void Main(string[] args)
        {
            string server = "127.0.0.1";
            string instance = "";
            foreach (string arg in args)
            {
                // Splitting at the first '=' keeps any later ones in the value, so instance=A=B
                // gives A=B. Keys ignore case, other arguments are skipped and a repeated key
                // keeps its last value.
                string[] parts = arg.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].ToLower() == "server")
                {
                    server = parts[1];
                }
                else if (parts.Length == 2 && parts[0].ToLower() == "instance")
                {
                    instance = parts[1];
                }
            }

            HSPI plugin = new HSPI();
            IScsServiceClient<IHSApplication> client = ScsServiceClientBuilder.CreateClient<IHSApplication>(new ScsTcpEndPoint(server, HS_PORT), plugin);
            IScsServiceClient<IAppCallbackAPI> clientCallback = ScsServiceClientBuilder.CreateClient<IAppCallbackAPI>(new ScsTcpEndPoint(server, HS_PORT), plugin);
            try
            {
                client.Connect();
                clientCallback.Connect();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Cannot connect to HomeSeer at {0}: {1}", server, ex.Message);
                return;
            }

            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS = client.ServiceProxy;
            app.HSCallback = clientCallback.ServiceProxy;
            app.Instance = instance;
            Console.WriteLine("Connected to HomeSeer at {0}{1}", server, instance != "" ? ", instance " + instance : "");
            app.HSCallback.Connect(plugin.Name, instance);

            while (!app.WillShutDown && client.CommunicationState == CommunicationStates.Connected)
            {
                Thread.Sleep(100);
            }
            client.Disconnect();
            clientCallback.Disconnect();
        }
    }
}
