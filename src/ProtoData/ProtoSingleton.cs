/// <summary>
/// The one record of a single-record tuning table. Its id is the record type's name, which is the
/// id the libraries' OnValidate gives the default record.
/// </summary>
public static class ProtoSingleton<T> where T : ProtoData
{
	public static readonly ProtoDataRef Id = new ProtoDataRef(typeof(T).Name);

	public static T inst
	{
		get { return Id.Data<T>(); }
	}
}
