/*
 * Keeps two static lists of LogData records, one for sent and one for received traffic, and public
 * sent and received queries that forward to shared private helpers. As written, the add methods
 * store nothing, the byte totals always come back as zero, and the by-tag queries return zero with
 * all three out arrays set to null, so callers must cope with null arrays.
 */
using System.Collections.Generic;
using TNet;

public class NetLog
{
	public static List<LogData> DataSent = new List<LogData>();
	public static List<LogData> DataReceived = new List<LogData>();

	/// <summary>
	/// One traffic record: a tag byte, a byte count and a float time, all set by the constructor.
	/// </summary>
	public struct LogData
	{
		public byte tag;
		public uint bytes;
		public float time;
		public LogData(byte tag,uint bytes,float time)
		{
			this.tag = tag;
			this.bytes = bytes;
			this.time = time;
		}
	}


	public static void AddDataSent(byte tag,uint bytes,float time)
	{
	}
	public static void AddDataReceived(byte tag,uint bytes,float time)
	{
	}

	public static uint NumRecentBytesSent(float minTime)
	{
		return NumRecentBytes(DataSent,minTime);
	}

	public static uint NumRecentBytesReceived(float minTime)
	{
		return NumRecentBytes(DataReceived,minTime);
	}

	static uint NumRecentBytes(List<LogData> dataList,float minTime)
	{
		return 0;
	}


	public static uint NumRecentBytesSentByTag(float minTime,out uint[] bytes,out byte[] tags,out int[] numTagPackets)
	{
		return NumRecentBytesByTag(DataSent,minTime,out bytes,out tags,out numTagPackets);
	}

	public static uint NumRecentBytesReceivedByTag(float minTime,out uint[] bytes,out byte[] tags,out int[] numTagPackets)
	{
		return NumRecentBytesByTag(DataReceived,minTime,out bytes,out tags,out numTagPackets);
	}

	static uint NumRecentBytesByTag(List<LogData> dataList,float minTime,out uint[] bytes,out byte[] tags,out int[] numTagPackets)
	{
		bytes = null;
		tags = null;
		numTagPackets = null;

		return 0;
	}
}
