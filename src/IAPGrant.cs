/*
 * Serializable grant of some amount of one currency, referenced by proto.
 */
using System;

[Serializable]
public class IAPGrant
{
    [RequiredProtoDataType(typeof(ProtoCurrency))]
    public ProtoDataRef item;
    public int amount;
}
