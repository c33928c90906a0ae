using System;

[Serializable]
	public class UGCLevelVersion2Extra
	{
		public UGCLevelVersion2Extra()
		{

		}


		/// <summary>
		/// Writes this object, including its six public fields, to a byte array with
		/// BinaryFormatter; the bytes are copied out with ToArray before the stream is closed.
		/// </summary>
		public byte[] SerializeToByteArray()
		{
			byte[] ByteArray = null;

			System.IO.MemoryStream memoryStream;
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter;

			memoryStream = new System.IO.MemoryStream();
			binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			
			binaryFormatter.Serialize(memoryStream, this);

			ByteArray = memoryStream.ToArray();

			memoryStream.Close();

			return ByteArray;
		}

		/// <summary>
		/// Reads the bytes into a temporary instance, then copies its fields onto this object so
		/// the caller's reference stays the same. Null or malformed input throws; the error is
		/// logged and then rethrown.
		/// </summary>
		public void DeserializeFromByteArray(byte[] byteArray)
		{
			try
			{
				System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(byteArray);
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter binaryFormatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// The binder runs before any object is built, so data naming another type fails
				// here instead of being cast.
				binaryFormatter.Binder = new ExtraOnlyBinder();
				UGCLevelVersion2Extra deserializedSet = (UGCLevelVersion2Extra)binaryFormatter.Deserialize(memoryStream);

				memoryStream.Close();

				// Each field must be copied by hand: a field added to the class but not listed
				// here is read from the bytes and then dropped.
				ugcLevelBytesLength = deserializedSet.ugcLevelBytesLength;
				buildID = deserializedSet.buildID;
				playerTexture = deserializedSet.playerTexture;
				musicMode = deserializedSet.musicMode;
				enemyTriggerMode = deserializedSet.enemyTriggerMode;
				levelEndMode = deserializedSet.levelEndMode;
		
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Failed to deserialize. " + e.Message);
				throw;
			}
		}

		// Only lets the formatter create this class, so untrusted level data cannot instantiate other types.
		private sealed class ExtraOnlyBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Only the full type name is compared; the assembly name is ignored.
				if (typeName == typeof(UGCLevelVersion2Extra).FullName)
				{
					return typeof(UGCLevelVersion2Extra);
				}

				throw new System.Runtime.Serialization.SerializationException("Unexpected type in level data: " + typeName);
			}
		}


		/// <summary>
		/// As a ushort, the length can be at most 65535.
		/// </summary>
		public ushort ugcLevelBytesLength;
		public ushort buildID;
		public byte playerTexture;
		public byte musicMode;
		public byte enemyTriggerMode;
		public byte levelEndMode;

	}
