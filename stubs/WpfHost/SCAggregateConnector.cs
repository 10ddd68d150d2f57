// Stand-in for the host program's message channel, which can't be had here. A control subscribes a
// handler; the program that hosts the stand-in delivers incoming messages with Deliver and receives
// every outgoing one through Sent.
using System;
using System.Collections.Generic;

namespace Bloomberg.SmartClient.ClientServices.ApplicationAggregateProperties
{
    public enum MessageEncoding { Xml, Ber, Ber64 }

    public delegate void AggregateHandler(string schemaName, Version version, MessageEncoding encoding, byte[] data);

    public class SCAggregateConnector
    {
        private static readonly List<SCAggregateConnector> _accepting = new List<SCAggregateConnector>();
        private AggregateHandler _handler;

        /// <summary>Raised for each message that a hosted control sends to the host.</summary>
        public static event AggregateHandler Sent;

        public void Subscribe(AggregateHandler handler)
        {
            _handler += handler;
        }

        /// <summary>From now on, messages that the host delivers reach this connector's handlers.</summary>
        public void AcceptExternalPropertyChanges()
        {
            lock (_accepting)
            {
                if (!_accepting.Contains(this))
                    _accepting.Add(this);
            }
        }

        public void Send(string schemaName, Version version, MessageEncoding encoding, byte[] data)
        {
            AggregateHandler sent = Sent;
            if (sent != null)
                sent(schemaName, version, encoding, data);
        }

        /// <summary>The host's side: hands one incoming message to every accepting connector's handlers.</summary>
        public static void Deliver(string schemaName, Version version, MessageEncoding encoding, byte[] data)
        {
            SCAggregateConnector[] connectors;
            lock (_accepting)
                connectors = _accepting.ToArray();
            foreach (SCAggregateConnector connector in connectors)
            {
                if (connector._handler != null)
                    connector._handler(schemaName, version, encoding, data);
            }
        }
    }
}
