// Stand-in for TNet's BinaryExtensions: WriteArray/ReadArray really serialize an array of values (a type tag and the value
// each): null, the primitive types, string, enums, Vector2/3/4, Quaternion, Color, Color32, Rect, arrays of any of these
// (nested object[] too) and plain classes/structs by their public fields. Both ends are this program; the bytes are not
// TNet's own layout. Engine objects (GameObject, components) cannot travel and are written as null with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TNet
{
	public static class BinaryExtensions
	{
		enum Tag : byte
		{
			Null, Bool, Byte, SByte, Short, UShort, Int, UInt, Long, ULong, Float, Double, Char, String,
			Vector2, Vector3, Vector4, Quaternion, Color, Color32, Rect, Bytes, Array, Enum, Fields
		}

		static readonly Dictionary<string, Type> mTypes = new Dictionary<string, Type>();

		public static void WriteArray(this BinaryWriter bw, params object[] objs)
		{
			if (objs == null) objs = new object[0];
			bw.Write(objs.Length);
			for (int i = 0; i < objs.Length; ++i) WriteObject(bw, objs[i]);
		}

		public static object[] ReadArray(this BinaryReader reader)
		{
			int count = reader.ReadInt32();
			object[] objs = new object[count];
			for (int i = 0; i < count; ++i) objs[i] = ReadObject(reader);
			return objs;
		}

		static void WriteObject(BinaryWriter bw, object obj)
		{
			if (obj == null) { bw.Write((byte)Tag.Null); return; }
			Type type = obj.GetType();

			if (type.IsEnum)
			{
				bw.Write((byte)Tag.Enum);
				bw.Write(type.AssemblyQualifiedName);
				bw.Write(Convert.ToInt64(obj));
				return;
			}

			switch (obj)
			{
				case bool v: bw.Write((byte)Tag.Bool); bw.Write(v); return;
				case byte v: bw.Write((byte)Tag.Byte); bw.Write(v); return;
				case sbyte v: bw.Write((byte)Tag.SByte); bw.Write(v); return;
				case short v: bw.Write((byte)Tag.Short); bw.Write(v); return;
				case ushort v: bw.Write((byte)Tag.UShort); bw.Write(v); return;
				case int v: bw.Write((byte)Tag.Int); bw.Write(v); return;
				case uint v: bw.Write((byte)Tag.UInt); bw.Write(v); return;
				case long v: bw.Write((byte)Tag.Long); bw.Write(v); return;
				case ulong v: bw.Write((byte)Tag.ULong); bw.Write(v); return;
				case float v: bw.Write((byte)Tag.Float); bw.Write(v); return;
				case double v: bw.Write((byte)Tag.Double); bw.Write(v); return;
				case char v: bw.Write((byte)Tag.Char); bw.Write((ushort)v); return;
				case string v: bw.Write((byte)Tag.String); bw.Write(v); return;
				case Vector2 v: bw.Write((byte)Tag.Vector2); bw.Write(v.x); bw.Write(v.y); return;
				case Vector3 v: bw.Write((byte)Tag.Vector3); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); return;
				case Vector4 v: bw.Write((byte)Tag.Vector4); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
				case Quaternion v: bw.Write((byte)Tag.Quaternion); bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
				case Color v: bw.Write((byte)Tag.Color); bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
				case Color32 v: bw.Write((byte)Tag.Color32); bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
				case Rect v: bw.Write((byte)Tag.Rect); bw.Write(v.x); bw.Write(v.y); bw.Write(v.width); bw.Write(v.height); return;
				case byte[] v: bw.Write((byte)Tag.Bytes); bw.Write(v.Length); bw.Write(v); return;
				case Array v:
					bw.Write((byte)Tag.Array);
					bw.Write(type.GetElementType().AssemblyQualifiedName);
					bw.Write(v.Length);
					for (int i = 0; i < v.Length; ++i) WriteObject(bw, v.GetValue(i));
					return;
				case UnityEngine.Object v:
					Debug.LogError("[TNet] Unable to serialize " + type.Name + " '" + v.name + "'");
					bw.Write((byte)Tag.Null);
					return;
			}

			FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
			bw.Write((byte)Tag.Fields);
			bw.Write(type.AssemblyQualifiedName);
			bw.Write(fields.Length);
			for (int i = 0; i < fields.Length; ++i)
			{
				bw.Write(fields[i].Name);
				WriteObject(bw, fields[i].GetValue(obj));
			}
		}

		static object ReadObject(BinaryReader br)
		{
			Tag tag = (Tag)br.ReadByte();
			switch (tag)
			{
				case Tag.Null: return null;
				case Tag.Bool: return br.ReadBoolean();
				case Tag.Byte: return br.ReadByte();
				case Tag.SByte: return br.ReadSByte();
				case Tag.Short: return br.ReadInt16();
				case Tag.UShort: return br.ReadUInt16();
				case Tag.Int: return br.ReadInt32();
				case Tag.UInt: return br.ReadUInt32();
				case Tag.Long: return br.ReadInt64();
				case Tag.ULong: return br.ReadUInt64();
				case Tag.Float: return br.ReadSingle();
				case Tag.Double: return br.ReadDouble();
				case Tag.Char: return (char)br.ReadUInt16();
				case Tag.String: return br.ReadString();
				case Tag.Vector2: return new Vector2(br.ReadSingle(), br.ReadSingle());
				case Tag.Vector3: return new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
				case Tag.Vector4: return new Vector4(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
				case Tag.Quaternion: return new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
				case Tag.Color: return new Color(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
				case Tag.Color32: return new Color32(br.ReadByte(), br.ReadByte(), br.ReadByte(), br.ReadByte());
				case Tag.Rect: return new Rect(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
				case Tag.Bytes: return br.ReadBytes(br.ReadInt32());
				case Tag.Array:
				{
					Type elementType = GetType(br.ReadString());
					Array array = Array.CreateInstance(elementType, br.ReadInt32());
					for (int i = 0; i < array.Length; ++i) array.SetValue(ReadObject(br), i);
					return array;
				}
				case Tag.Enum: return Enum.ToObject(GetType(br.ReadString()), br.ReadInt64());
				case Tag.Fields:
				{
					Type type = GetType(br.ReadString());
					object obj = type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null
						? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
					int count = br.ReadInt32();
					for (int i = 0; i < count; ++i)
					{
						FieldInfo field = type.GetField(br.ReadString(), BindingFlags.Instance | BindingFlags.Public);
						object value = ReadObject(br);
						if (field != null) field.SetValue(obj, value);
					}
					return obj;
				}
			}
			throw new InvalidDataException("[TNet] Unknown value tag " + (byte)tag);
		}

		static Type GetType(string name)
		{
			Type type;
			if (!mTypes.TryGetValue(name, out type))
			{
				type = Type.GetType(name, true);
				mTypes[name] = type;
			}
			return type;
		}
	}
}
