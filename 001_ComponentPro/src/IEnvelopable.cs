/*
 * Serializable type that can also pack and unpack its state into an EnvelopeState.
 */
using System.Runtime.Serialization;

internal interface IEnvelopable : ISerializable
{
    void Pack(EnvelopeState state);
    void Unpack(EnvelopeState state);
}
