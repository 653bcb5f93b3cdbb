/*
 * Creates a WCF client proxy for contract T over net.tcp with security off, at an address whose
 * path is the contract type's name, and exposes it through Channel.
 */
using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// Built once in the constructor; every read of Channel returns this same proxy.
        /// </summary>
        private T g_channel;

        #region Constructor
        /// <summary>Abre un canal de sesión hacia net.tcp://pStServidor:pStPuerto/ seguido del nombre del contrato.</summary>
        public ServiceWrapper(string pStServidor, string pStPuerto)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress direccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name);
            g_channel = new ChannelFactory<T>(binding, direccion).CreateChannel();
        }
        #endregion

        public T Channel
        {
            get { return g_channel; }
        }
    }
}
