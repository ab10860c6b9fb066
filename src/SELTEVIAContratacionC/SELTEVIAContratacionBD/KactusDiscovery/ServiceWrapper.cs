using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    // Crea el canal WCF hacia el servidor de aplicaciones:
    // net.tcp://host:port/<nombre del contrato>, con sesiones y sin seguridad.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            var factory = new ChannelFactory<T>(binding, address);
            // The behaviors have to be swapped before CreateChannel opens the factory.
            OperationKnownTypesBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }

    // Mono no entrega al serializador los [ServiceKnownType] de una operacion sincrona,
    // y sin ellos no viaja un object[] en un parametro object; este comportamiento se los entrega.
    public class OperationKnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        readonly OperationDescription operation;

        public OperationKnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            this.operation = operation;
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            // The knownTypes passed in are ignored, and the operation's own known types are used
            // instead.
            return base.CreateSerializer(type, name, ns, operation.KnownTypes);
        }

        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (var operation in endpoint.Contract.Operations)
            {
                // Without this removal the default behavior would stay alongside the new one. The
                // server endpoint goes through the same swap, so both ends serialize alike.
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new OperationKnownTypesBehavior(operation));
            }
        }
    }
}
