/*
 * Copies an object graph by serializing it with BinaryFormatter into a memory stream, rewinding it
 * and deserializing, so the types involved must be serializable.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

/// <summary>
/// Generic utils 17-3-16 .
/// </summary>
public class GenericUtils {
	
	public static T DeepClone<T>(T obj)
	{
		using( MemoryStream ms = new MemoryStream() )
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize( ms,obj );
			ms.Position = 0;

			return (T) formatter.Deserialize( ms );
		}
	}
}
