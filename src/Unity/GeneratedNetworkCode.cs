/*
 * Reads and writes the network report types of KTNetworkManager with Unity's NetworkReader and
 * NetworkWriter. Each array is sent as a 16-bit count followed by its elements, and each report as
 * its fields in a fixed order, so every _Write method must stay in step with its _Read counterpart
 * field by field. Integer counters use the packed variable-length encoding, which takes fewer
 * bytes for small values. The category and the two report times are written at fixed size.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace Unity
{
	[StructLayout (LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class GeneratedNetworkCode
	{
		public static KTNetworkManager.CatLog _ReadCatLog_KTNetworkManager(NetworkReader reader)
		{
			// Field order must match _WriteCatLog_KTNetworkManager: the category as a fixed 4-byte
			// int, then the packed count and the two packed totals.
			return new KTNetworkManager.CatLog
			{
				cat = (KTNetworkManager.ETransmissionCat)reader.ReadInt32(),
				count = (int)reader.ReadPackedUInt32(),
				totalSent = (long)reader.ReadPackedUInt64(),
				longestMessage = (long)reader.ReadPackedUInt64()
			};
		}
		public static KTNetworkManager.CatLog[] _ReadArrayCatLog_None(NetworkReader reader)
		{
			ushort num = reader.ReadUInt16();
			// A zero count yields an empty array, never null, so a null array that was written is
			// read back as empty.
			if (num == 0)
			{
				return new KTNetworkManager.CatLog[0];
			}
			KTNetworkManager.CatLog[] array = new KTNetworkManager.CatLog[(ulong)num];
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				array[(int)num2] = GeneratedNetworkCode._ReadCatLog_KTNetworkManager(reader);
			}
			return array;
		}
		public static int[] _ReadArrayInt32_None(NetworkReader reader)
		{
			ushort num = reader.ReadUInt16();
			if (num == 0)
			{
				return new int[0];
			}
			int[] array = new int[(ulong)num];
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				// The unsigned value is cast back to int, so negatives round-trip: -1 is written
				// as 4294967295 and read back as -1.
				array[(int)num2] = (int)reader.ReadPackedUInt32();
			}
			return array;
		}
		public static KTNetworkManager.NetReport _ReadNetReport_KTNetworkManager(NetworkReader reader)
		{
			// Field order must match _WriteNetReport_KTNetworkManager. gameEventCounts and
			// errorCounts share the same int-array format.
			return new KTNetworkManager.NetReport
			{
				playerId = (int)reader.ReadPackedUInt32(),
				categoryLogs = GeneratedNetworkCode._ReadArrayCatLog_None(reader),
				popCounter = (int)reader.ReadPackedUInt32(),
				showNetworkErrorScreenCounter = (int)reader.ReadPackedUInt32(),
				firstReport = reader.ReadDouble(),
				lastReport = reader.ReadDouble(),
				gameEventCounts = GeneratedNetworkCode._ReadArrayInt32_None(reader),
				errorCounts = GeneratedNetworkCode._ReadArrayInt32_None(reader)
			};
		}
		public static KTNetworkManager.NetReport[] _ReadArrayNetReport_None(NetworkReader reader)
		{
			ushort num = reader.ReadUInt16();
			if (num == 0)
			{
				return new KTNetworkManager.NetReport[0];
			}
			KTNetworkManager.NetReport[] array = new KTNetworkManager.NetReport[(ulong)num];
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				array[(int)num2] = GeneratedNetworkCode._ReadNetReport_KTNetworkManager(reader);
			}
			return array;
		}
		public static void _WriteCatLog_KTNetworkManager(NetworkWriter writer, KTNetworkManager.CatLog value)
		{
			writer.Write((int)value.cat);
			writer.WritePackedUInt32((uint)value.count);
			writer.WritePackedUInt64((ulong)value.totalSent);
			writer.WritePackedUInt64((ulong)value.longestMessage);
		}
		public static void _WriteArrayCatLog_None(NetworkWriter writer, KTNetworkManager.CatLog[] value)
		{
			// A null array is written as count 0, giving the same bytes as an empty array.
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			// The length goes out as a 16-bit count, matching ReadUInt16 on the reading side.
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				GeneratedNetworkCode._WriteCatLog_KTNetworkManager(writer, value[(int)num2]);
			}
		}
		public static void _WriteArrayInt32_None(NetworkWriter writer, int[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				writer.WritePackedUInt32((uint)value[(int)num2]);
			}
		}
		/// <summary>
		/// Same body and wire format as _WriteArrayInt32_None, which is why the reader uses
		/// _ReadArrayInt32_None for errorCounts.
		/// </summary>
		public static void _WriteArrayInt32_ErrorCounts(NetworkWriter writer, int[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				writer.WritePackedUInt32((uint)value[(int)num2]);
			}
		}
		public static void _WriteNetReport_KTNetworkManager(NetworkWriter writer, KTNetworkManager.NetReport value)
		{
			writer.WritePackedUInt32((uint)value.playerId);
			GeneratedNetworkCode._WriteArrayCatLog_None(writer, value.categoryLogs);
			writer.WritePackedUInt32((uint)value.popCounter);
			writer.WritePackedUInt32((uint)value.showNetworkErrorScreenCounter);
			// The two report times go out as 8-byte doubles, not packed.
			writer.Write(value.firstReport);
			writer.Write(value.lastReport);
			GeneratedNetworkCode._WriteArrayInt32_None(writer, value.gameEventCounts);
			GeneratedNetworkCode._WriteArrayInt32_ErrorCounts(writer, value.errorCounts);
		}
		public static void _WriteArrayNetReport_None(NetworkWriter writer, KTNetworkManager.NetReport[] value)
		{
			if (value == null)
			{
				writer.Write((ushort)0);
				return;
			}
			ushort num = (ushort)value.Length;
			writer.Write(num);
			for (ushort num2 = 0; num2 < num; num2 += 1)
			{
				GeneratedNetworkCode._WriteNetReport_KTNetworkManager(writer, value[(int)num2]);
			}
		}
	}
}
