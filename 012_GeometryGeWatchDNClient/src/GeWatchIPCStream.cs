/*
 * Buffers drawing commands for a separate viewer process and sends them over a named shared-memory
 * channel. Each command is one type byte followed by its fields, appended to an in-memory buffer
 * between BeginWriteCommand and EndWriteCommand. BeginObject and EndObject keep a nesting counter.
 * The buffer is sent when the outermost object ends, or when it grows past MaxBufferSize, so
 * nested output goes out as one batch. Flush sends a leading part of the buffer and keeps any
 * remainder by swapping two streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IPCUtils.SharedMemIPC;

namespace Geometry.GeWatchDNClient {
	/// <summary>
	/// Each value is written as the first byte of a command, so the member order fixes the codes;
	/// inserting a member shifts every later value.
	/// </summary>
	enum TGeWatchCommand : byte {
		gwNone = 0,
		gwOpenObject,
		gwCloseObject,

		gwStartCurve,
		gwStopCurve,
		gwCutTo,
		gwArcTo,

		gwPoint,
		gwArrow,
		gwBox,

		gwSetProperty,
		gwSetFormat,

		gwClear,
		gwClearImmediate,

		gwLine,
		gwCircle,
		gwArc,

		gwLineColor,
		gwLineWidth,

		gwStartCurve3d,
		gwStopCurve3d,
		gwCutTo3d,

		gwPoint3d,
		gwArrow3d,

		gwStartTriangles,
		gwAddTriangleVertex,
		gwSetVertexNormal,
		gwCloseTriangles,

		gwCube,
		gwSetObjectLCS,

		gwGlBegin,
		gwGlEnd,
		gwGlVertex,
		gwGlNormal,
		gwGlEnable,
		gwGlDisable,
	}

	class GeWatchIPCStream : IDisposable {
		public const string SharedFileName = "GEWatchDirectIPC";
		public const int SharedMemSize = 1000000;
		public const int MaxBufferSize = 999936;
		public const int WaitTimeout = 2000;

		public const int cmdFlush = 1;
		public const int cmdIsGEWatchRunning = 2;

		private SharedMemClient fClient;

		private MemoryStream fBuffer = null;
		private MemoryStream fSecondBuffer = null;
		private long fStartPos = 0;
		/// <summary>
		/// Nesting depth of open objects. EndObject flushes the buffer when this count returns to
		/// zero.
		/// </summary>
		private int fObjectsLevel = 0;

		public GeWatchIPCStream() {
			fClient = new SharedMemClient(SharedFileName, SharedMemSize);
			fBuffer = new MemoryStream();
			fSecondBuffer = new MemoryStream();
			fObjectsLevel = 0;
		}

		~GeWatchIPCStream() {
			Dispose();
		}

		public void Dispose() {
			if (fClient != null) {
				fClient.Dispose();
				fClient = null;
				fBuffer.Dispose();
				fBuffer = null;
				fSecondBuffer.Dispose();
				fSecondBuffer = null;
			}
		}

		public bool IsGEWatchRunning() {
			bool res = false;
			// Returns true only if the request completed and the boolean in the reply was true.
			return fClient.SendRequest((stream) => {
				IPCStream.WriteInt(stream, cmdIsGEWatchRunning);
			}, (stream) => {
				res = IPCStream.ReadBool(stream);
			},
			WaitTimeout) && res;
		}

		public void BeginObject() {
			fObjectsLevel++;
		}

		public void EndObject() {
			// An EndObject at depth zero is ignored, so extra calls neither go negative nor flush.
			if (fObjectsLevel > 0) {
				fObjectsLevel--;
				if (fObjectsLevel == 0) {
					Flush(fBuffer.Length);
				}
			}
		}

		public Stream BeginWriteCommand(TGeWatchCommand cmd) {
			// Records where this command starts, so that EndWriteCommand can cut the buffer just
			// before it.
			fStartPos = fBuffer.Position;
			IPCStream.WriteByte(fBuffer, (byte)cmd);
			return fBuffer;
		}

		public void EndWriteCommand() {
			// Past the limit, only the commands before this one are sent. For example, with
			// 999,900 bytes buffered and a 50-byte command taking Position to 999,950,
			// Flush(999900) sends the earlier bytes and the 50-byte command starts the new buffer.
			if (fBuffer.Position > MaxBufferSize) {
				Flush(fStartPos);
			}
			fStartPos = fBuffer.Position;
		}

		private void Flush(long size) {
			if (size > 0) {
				// Message layout: cmdFlush, then the byte count, then the first size bytes of the
				// buffer.
				fClient.SendRequest((stream) => {
					IPCStream.WriteInt(stream, cmdFlush);
					IPCStream.WriteInt(stream, (int)size);
					fBuffer.Position = 0;
					byte[] data = new byte[size];
					fBuffer.Read(data, 0, (int)size);
					stream.Write(data, 0, (int)size);
				}, null, WaitTimeout);
				// Bytes after size are moved into the second stream, which then becomes the active
				// buffer with its position at the end, so writing continues after the kept
				// command.
				fSecondBuffer.Position = 0;
				fBuffer.Position = size;
				size = fBuffer.Length - size;
				if (size > 0) {
					fBuffer.CopyTo(fSecondBuffer, (int)size);
				}
				fSecondBuffer.SetLength(fSecondBuffer.Position);
				fBuffer.Position = 0;
				fBuffer.SetLength(0);
				MemoryStream tmp = fBuffer;
				fBuffer = fSecondBuffer;
				fSecondBuffer = tmp;
			}
		}

		public void WriteByte(byte Value) {
			IPCStream.WriteByte(fBuffer, Value);
		}

		public void WriteBool(bool Value) {
			IPCStream.WriteWordBool(fBuffer, Value);
		}

		public void WriteInt(int Value) {
			IPCStream.WriteInt(fBuffer, Value);
		}

		public void WriteDouble(double Value) {
			IPCStream.WriteDouble(fBuffer, Value);
		}

		public void WriteString(string Value) {
			IPCStream.WriteUnicodeString(fBuffer, Value);
		}
	}
}
