// Plain stand-in for HomeSeer's HSCF connection library, not HomeSeer's library: the client builder hands the plug-in the in-process HomeSeer (HomeSeerHost).
using HomeSeerAPI;
using HSCF.Communication.Scs.Communication;
using HSCF.Communication.Scs.Communication.EndPoints.Tcp;

namespace HSCF.Communication.ScsServices.Service
{
    public class ScsService
    {
    }
}

namespace HSCF.Communication.Scs.Communication
{
    public enum CommunicationStates
    {
        Disconnected,
        Connected
    }
}

namespace HSCF.Communication.Scs.Communication.EndPoints.Tcp
{
    // HomeSeer's address; the stand-in runs in the plug-in's own process
    public class ScsTcpEndPoint
    {
        public ScsTcpEndPoint(string ipAddress, int port)
        {
        }
    }
}

namespace HSCF.Communication.ScsServices.Client
{
    public interface IScsServiceClient<T>
    {
        T ServiceProxy { get; }
        CommunicationStates CommunicationState { get; }
        void Connect();
        void Disconnect();
    }

    public static class ScsServiceClientBuilder
    {
        public static IScsServiceClient<T> CreateClient<T>(ScsTcpEndPoint endPoint, object clientObject) where T : class
        {
            return new Client<T>(HomeSeerHost.For((IPlugInAPI)clientObject));
        }

        private class Client<T> : IScsServiceClient<T> where T : class
        {
            private readonly HomeSeerHost m_host;
            private bool m_connected;

            public Client(HomeSeerHost host)
            {
                m_host = host;
            }

            public T ServiceProxy => m_host as T;

            public CommunicationStates CommunicationState => m_connected && m_host.Running ? CommunicationStates.Connected : CommunicationStates.Disconnected;

            /// <summary>
            /// Only sets a flag and cannot fail, unlike the HSCF client, which opens a TCP
            /// connection to HomeSeer; the reported state here also follows the host's Running
            /// flag.
            /// </summary>
            public void Connect()
            {
                m_connected = true;
            }

            public void Disconnect()
            {
                m_connected = false;
            }
        }
    }
}
