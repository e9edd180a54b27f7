using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Client channel of contract T to the service at net.tcp://{servidor}:{puerto}/{name of T}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        /// <summary>
        /// servidor is the server's host name or address, puerto its TCP port.
        /// </summary>
        public ServiceWrapper(string servidor, string puerto)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            KnownArraysBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }

    /// <summary>
    /// Makes object[] a known type of every operation: Mono ignores [ServiceKnownType] on
    /// synchronous operations, so an object that carries an object[] would not cross.
    /// </summary>
    public class KnownArraysBehavior : DataContractSerializerOperationBehavior
    {
        public KnownArraysBehavior(OperationDescription operation)
            : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            var types = new List<Type>(knownTypes);
            types.Add(typeof(object[]));
            return base.CreateSerializer(type, name, ns, types);
        }

        /// <summary>
        /// Puts this behaviour in place of the stock one on every operation of the contract.
        /// </summary>
        public static void Apply(ContractDescription contract)
        {
            foreach (OperationDescription operation in contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArraysBehavior(operation));
            }
        }
    }
}
