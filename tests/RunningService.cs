using System;
using System.Reflection;
using System.ServiceModel;
using Melreren.AlvaDex;

namespace AlvaDex.Tests
{
    /// <summary>
    /// The real AlvaDexService started and stopped as the service control manager does it
    /// (OnStart, OnStop), with a channel to its WCF endpoint as the front end opens it.
    /// </summary>
    internal sealed class RunningService : IDisposable
    {
        public readonly Melreren.AlvaDex.AlvaDexService Service = new Melreren.AlvaDex.AlvaDexService();
        readonly ChannelFactory<IWcfService> factory;
        public readonly IWcfService Channel;

        public RunningService()
        {
            Invoke("OnStart", new object[] { new string[0] });
            factory = new ChannelFactory<IWcfService>(new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:8523/AlvaDex");
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// Calls one of the service's own handlers, as the event it is subscribed to would.
        /// </summary>
        public void Invoke(string method, params object[] args)
        {
            typeof(Melreren.AlvaDex.AlvaDexService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, args);
        }

        public void Dispose()
        {
            factory.Abort();
            Invoke("OnStop");
        }
    }
}
