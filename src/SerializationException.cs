using System;

/// <summary>
/// Thrown when a stream ends early or holds a type the serializer can't handle.
/// </summary>
public class SerializationException : Exception
{
}
