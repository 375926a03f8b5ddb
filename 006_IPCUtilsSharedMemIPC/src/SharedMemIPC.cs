/*
 * Implements a request/response channel between processes over two named memory-mapped files,
 * coordinated by named mutexes and manual-reset events whose names are all derived from one server
 * name. A SharedMemServer thread signals that it has started and is listening, waits for
 * request-ready, runs OnHandleRequest on the request and response views under both memory locks,
 * then signals response-ready and waits for the client to finish. SharedMemClient.SendRequest
 * writes into the request view, sets request-ready, waits for response-ready, reads the response
 * and sets request-finished. IPCStream supplies the binary encoding both sides use inside the
 * views. Client waits also watch the server mutex, so a missing or dead server ends them early.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace IPCUtils.SharedMemIPC {

/// <summary>
/// Run by the server loop after response-ready has been set, so its work does not delay the client
/// reading the response.
/// </summary>
public delegate void DelayedProcedure();
// stream passed to HandleRequest must be freely accessible by the user to be written results into
// DelayedProc is an optional action to be performed after response has been finished
// keep it at its default = nil value otherwise
public delegate void HandleRequestProc(Stream Request, Stream Response, ref DelayedProcedure DelayedProc);
/// <summary>
/// Receives a view stream that has already been positioned at 0, either to write the request or to
/// read the response.
/// </summary>
public delegate void HandleStreamProc(Stream stream);

/// <summary>
/// Builds the names of the kernel objects from the server name, so that client and server processes
/// open the same files, mutexes and events.
/// </summary>
public static class SharememUtils
{
    public static string ResponseFileName(string name)
    {
        return name + "_Response";
    }

    public static string RequestFileName(string name)
    {
        return name + "_Request";
    }

    public static string RequestMemLockName(string name)
    {
        return name + "request_mem_lock";
    }

    public static string ResponseMemLockName(string name)
    {
        return name + "response_mem_lock";
    }

    public static Mutex ServerMutex(bool init_own, string srv_name)
    {
        // The server passes true and keeps ownership for its lifetime; clients only open it and
        // treat acquiring it as a sign that no live server holds it.
        return new Mutex(init_own, ServerMutexName(srv_name));
    }

    public static Mutex ClientMutex(bool init_own, string srv_name)
    {
        // we always claim this mutex to indicate that client operation in progress (the mutex holds against server thread crash)
        return new Mutex(true, ClientMutexName(srv_name));
    }

    public static string ServerMutexName(string name)
    {
        return name + "server_exists_mutex";
    }

    public static string ClientMutexName(string name)
    {
        return name + "_client_exists_mutex";
    }

    static string RequestReadyEventName(string name)
    {
        return name + "_RequestReadyEvent";
    }

    static string ResponseReadyEventName(string name)
    {
        return name + "_ResponseReadyEvent";
    }

    static string RequestFinishedEventName(string name)
    {
        return name + "_RequestFinishedEvent";
    }

    static string ServerListeningEventName(string name)
    {
        return name + "_ServerListeningEvent";
    }

    static string ServerStartedEventName(string name)
    {
        return name+"_server_started_event";
    }

    public static EventWaitHandle RequestReadyEvent(bool InitState, EventResetMode Mode, string SrvName)
    {
        // For a named event, InitState only takes effect when this call creates the event; an
        // existing event keeps its current state.
        return NamedEvent(InitState, Mode, RequestReadyEventName(SrvName));
    }

    public static EventWaitHandle ResponseReadyEvent(bool InitState, EventResetMode Mode, string SrvName)
    {
        return NamedEvent(InitState, Mode,ResponseReadyEventName(SrvName));
    }

    public static EventWaitHandle RequestFinishedEvent(bool InitState, EventResetMode Mode, string SrvName)
    {
        return NamedEvent(InitState, Mode, RequestFinishedEventName(SrvName));
    }

    public static EventWaitHandle ServerListeningEvent(bool InitState, EventResetMode Mode, string SrvName)
    {
        return NamedEvent(InitState, Mode, ServerListeningEventName(SrvName));
    }

    public static EventWaitHandle ServerStartedEvent(bool InitState, EventResetMode Mode, string SrvName)
    {
        return NamedEvent(InitState, Mode, ServerStartedEventName(SrvName));
    }

    public static EventWaitHandle RequestReadyEvent(string SrvName)
    {
        // This shorthand and the four that follow give a manual-reset event that starts
        // unsignalled, so a Set stays visible until someone calls Reset.
        return RequestReadyEvent(false, EventResetMode.ManualReset, SrvName);
    }

    public static EventWaitHandle ResponseReadyEvent(string SrvName)
    {
        return ResponseReadyEvent(false, EventResetMode.ManualReset, SrvName);
    }

    public static EventWaitHandle RequestFinishedEvent(string SrvName)
    {
        return RequestFinishedEvent(false, EventResetMode.ManualReset, SrvName);
    }

    public static EventWaitHandle ServerListeningEvent(string SrvName)
    {
        return ServerListeningEvent(false, EventResetMode.ManualReset, SrvName);
    }

    public static EventWaitHandle ServerStartedEvent(string SrvName)
    {
        return ServerStartedEvent(false, EventResetMode.ManualReset, SrvName);
    }

    static EventWaitHandle NamedEvent(bool InitState, EventResetMode Mode, string Name)
    {
        return new EventWaitHandle(InitState, Mode, Name);
    }
}



public class SharedMemObject
{
    /// <summary>
    /// WaitOne raises AbandonedMutexException when the previous owner ended while still holding the
    /// mutex; callers here do not catch it.
    /// </summary>
    protected void Lock(Mutex m)
    {
        m.WaitOne();
    }

    protected void Unlock(Mutex m)
    {
        m.ReleaseMutex();
    }
}

public static class IPCStream
{
    public static void WriteByte(Stream stream, byte Value)
    {
        stream.WriteByte(Value);
    }

    public static void WriteBool(Stream stream, bool Value)
    {
        // BitConverter uses the machine's byte order. Both ends share one machine, so the writer
        // and the reader agree on that order.
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }

    /// <summary>
    /// Writes two bytes, 0x0000 for false and 0xFFFF for true, unlike WriteBool, which writes a
    /// single byte.
    /// </summary>
    public static void WriteWordBool(Stream stream, bool Value)
    {
        ushort B=0;
        if(Value) B=0xFFFF;
        byte[] A=BitConverter.GetBytes(B);
        stream.Write(A, 0, A.Length);
    }

    public static void WriteInt(Stream stream, int Value)
    {
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }

    public static void WriteDouble(Stream stream, double Value)
    {
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }

    /// <summary>
    /// Layout is an int32 byte count followed by that many UTF-8 bytes. For "é" this is 2 and then
    /// two bytes, because the length counts bytes, not characters.
    /// </summary>
    public static void WriteString(Stream stream, string Value)
    {
        byte[] Bytes= System.Text.Encoding.UTF8.GetBytes(Value);
        WriteInt(stream, Bytes.Length);
        if(Bytes.Length>0) stream.Write(Bytes, 0, Bytes.Length);
    }

    /// <summary>
    /// A null or empty string is written as length 0 with no payload. Otherwise the prefix is the
    /// UTF-16 char count, and the payload is twice as many bytes, which is the amount
    /// ReadUnicodeString multiplies back.
    /// </summary>
    public static void WriteUnicodeString(Stream stream, string Value)
    {
        int L=0;
        if(!string.IsNullOrEmpty(Value)) L=Value.Length;
        WriteInt(stream, L);
        if(L>0) {
            byte[] Bytes= System.Text.Encoding.Unicode.GetBytes(Value);
            stream.Write(Bytes, 0, Bytes.Length);
        }
    }

    public static byte ReadByte(Stream stream)
    {
        return (byte)stream.ReadByte();
    }

    /// <summary>
    /// Rejects a byte count that is negative, does not fit in an int, or, on a seekable stream,
    /// exceeds what remains. With 6 bytes left, a count of 10 throws EndOfStreamException before
    /// any buffer is allocated.
    /// </summary>
    static int CheckedLength(Stream stream, long Count)
    {
        if(Count<0 || Count>int.MaxValue || (stream.CanSeek && Count>stream.Length-stream.Position))
            throw new EndOfStreamException();
        return (int)Count;
    }

    public static bool ReadBool(Stream stream)
    {
        byte[] A=new byte[1];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToBoolean(A);
    }

    public static int ReadInt(Stream stream)
    {
        byte[] A=new byte[4];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToInt32(A);
    }

    public static double ReadDouble(Stream stream)
    {
        byte[] A=new byte[8];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToDouble(A);
    }

    public static string ReadString(Stream stream)
    {
        // A length of zero or less yields an empty string, so an empty string and a null string
        // written by WriteUnicodeString read back the same way.
        int Len=ReadInt(stream);
        if(Len>0) {
            byte[] A=new byte[CheckedLength(stream, Len)];
            stream.Read(A, 0, A.Length);
            return System.Text.Encoding.UTF8.GetString(A);
        } else {
            return "";
        }
    }

    public static string ReadUnicodeString(Stream stream)
    {
        int Len=ReadInt(stream);
        if(Len>0) {
            // Len is a char count and is widened to long before doubling, so a huge prefix gives a
            // large count that CheckedLength rejects instead of an overflowed int.
            byte[] Bytes=new byte[CheckedLength(stream, (long)Len*2)];
            stream.Read(Bytes, 0, Bytes.Length);
            return System.Text.Encoding.Unicode.GetString(Bytes);
        } else {
            return "";
        }
    }

    /// <summary>
    /// Buffer.BlockCopy copies raw bytes, so T must be a primitive type and ElementSize must equal
    /// its size. For an int[3] with ElementSize 4, the output is the count 3 followed by 12 bytes.
    /// </summary>
    public static void WriteArray<T>(Stream stream, int ElementSize, T[] Value) where T: struct
    {
        int N=Value.Length;
        WriteInt(stream, N);
        if(N<1) return;
        N*=ElementSize;
        byte[] A=new byte[N];
        Buffer.BlockCopy(Value, 0, A, 0, N);
        stream.Write(A, 0, A.Length);
    }

    public static T[] ReadArray<T>(Stream stream, int ElementSize) where T: struct
    {
        int N=ReadInt(stream);
        // An empty or negative count returns null rather than an empty array, so callers must
        // check for null.
        if(N<1) return null;
        // The product is taken as a long. A count of 1,000,000,000 with ElementSize 8 gives 8e9,
        // which exceeds int.MaxValue and throws before the array is allocated.
        int Size=CheckedLength(stream, (long)N*ElementSize);
        T[] Result=new T[N];
        N=Size;
        byte[] A=new byte[N];
        stream.Read(A, 0, A.Length);
        Buffer.BlockCopy(A, 0, Result, 0, N);
        return Result;
    }

    public static long ReadInt64(Stream stream)
    {
        byte[] A=new byte[8];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToInt64(A);
    }

    public static void WriteInt64(Stream stream, long Value)
    {
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }

    public static uint ReadUInt(Stream stream)
    {
        byte[] A=new byte[4];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToUInt32(A);
    }

    public static void WriteUInt(Stream stream, uint Value)
    {
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }

    public static ulong ReadUInt64(Stream stream)
    {
        byte[] A=new byte[8];
        stream.Read(A, 0, A.Length);
        return BitConverter.ToUInt64(A);
    }

    public static void WriteUInt64(Stream stream, ulong Value)
    {
        byte[] A=BitConverter.GetBytes(Value);
        stream.Write(A, 0, A.Length);
    }
}

/// <summary>
/// Client side of the channel. It opens every shared object in its constructor, and SendRequest
/// runs one complete exchange per call.
/// </summary>
public class SharedMemClient : SharedMemObject, IDisposable
{
    bool fDisposed;
    String fName;
    long fMemSize;

    MemoryMappedFile fRequestMem;
    MemoryMappedFile fResponseMem;
    MemoryMappedViewStream fRequestStream;
    MemoryMappedViewStream fResponseStream;

    Mutex fRequestMutex;
    Mutex fResponseMutex;
    Mutex FSrvMutex;

    EventWaitHandle fRequestReadyEvent;
    EventWaitHandle fResponseReadyEvent;
    EventWaitHandle fRequestFinishedEvent;
    EventWaitHandle fServerListeningEvent;

    public SharedMemClient(String Name, long MemSize)
    {
        fDisposed=false;

        fName=Name;
        fMemSize=MemSize;
        // CreateOrOpen lets the client start before the server: whichever side runs first creates
        // the mapping and the other opens it.
        fRequestMem = MemoryMappedFile.CreateOrOpen(SharememUtils.RequestFileName(fName), fMemSize);
        fRequestStream = fRequestMem.CreateViewStream();

        fResponseMem = MemoryMappedFile.CreateOrOpen(SharememUtils.ResponseFileName(fName), fMemSize);
        fResponseStream = fResponseMem.CreateViewStream();

        fRequestMutex = new Mutex(false, SharememUtils.RequestMemLockName(fName));
        fResponseMutex = new Mutex(false, SharememUtils.ResponseMemLockName(fName));
        // Opened without ownership. It is only used as an extra handle in WaitFor, to detect
        // whether a server holds it.
        FSrvMutex = SharememUtils.ServerMutex(false, fName);

        fRequestReadyEvent=SharememUtils.RequestReadyEvent(fName);
        fResponseReadyEvent=SharememUtils.ResponseReadyEvent(fName);
        fRequestFinishedEvent=SharememUtils.RequestFinishedEvent(fName);
        fServerListeningEvent=SharememUtils.ServerListeningEvent(fName);
    }

    /// <summary>
    /// The finalizer goes through Dispose, and the fDisposed flag makes a later explicit Dispose do
    /// nothing.
    /// </summary>
    ~SharedMemClient()
    {
        Dispose();
    }

    public void Dispose()
    {
        if(fDisposed) return;
        fDisposed=true;

        fRequestStream.Dispose();
        fRequestStream=null;
        fResponseStream.Dispose();
        fResponseStream=null;

        fRequestMem.Dispose();
        fRequestMem=null;
        fResponseMem.Dispose();
        fResponseMem=null;

        fRequestMutex.Dispose();
        fRequestMutex=null;
        fResponseMutex.Dispose();
        fResponseMutex=null;
        FSrvMutex.Dispose();
        FSrvMutex=null;

        fRequestReadyEvent.Dispose();
        fRequestReadyEvent=null;
        fResponseReadyEvent.Dispose();
        fResponseReadyEvent=null;
        fRequestFinishedEvent.Dispose();
        fRequestFinishedEvent=null;
        fServerListeningEvent.Dispose();
        fServerListeningEvent=null;
    }

    /// <summary>
    /// Returns true only when wh is signalled within Timeout milliseconds; -1 waits indefinitely.
    /// </summary>
    bool WaitFor(WaitHandle wh, int Timeout=-1)
    {
        return WaitFor(new WaitHandle[] { wh }, Timeout);
    }

    bool WaitFor(WaitHandle[] wait_list, int Timeout=-1)
    {
        bool Result=false;
        try {
            // The server mutex is appended as the last handle. When waiting for one event, index 1
            // means the mutex was acquired rather than the event being signalled.
            WaitHandle[] wha=new WaitHandle[wait_list.Length+1];
            wait_list.CopyTo(wha, 0);
            wha[wait_list.Length]=FSrvMutex;
            int idx=WaitHandle.WaitAny(wha, Timeout);

            // Acquiring the server mutex means no server currently owns it. The mutex is given
            // back straight away, and the wait reports failure.
            if(idx==wait_list.Length) {
                try {
                    FSrvMutex.ReleaseMutex();
                } catch { }
            } else if(idx!=WaitHandle.WaitTimeout) Result=true;
        } catch(AbandonedMutexException e) {
            // An abandoned server mutex means the server ended while holding it. Ownership then
            // passes to this thread, so it is released before returning false.
            if(e.MutexIndex==wait_list.Length) {
                try {
                    FSrvMutex.ReleaseMutex();
                } catch { }
            }
            Result=false;
        } catch {
            // Any other failure, including disposed handles, is also reported as false, not
            // thrown.
            Result=false;
        }
        return Result;
    }
    /// <summary>
    /// The started event is set when the server thread begins its loop and reset when the loop
    /// exits. The result is false on timeout or when no server holds the server mutex.
    /// </summary>
    public bool CheckForServerStarted(int Timeout)
    {
        bool Result=false;
        using(var evStarted=SharememUtils.ServerStartedEvent(fName)) {
            Result=this.WaitFor(evStarted, Timeout);
        }
        return Result;
    }

    public bool SendRequest(HandleStreamProc WriteRequest, HandleStreamProc ReadResponse, int ConnectionTimeout)
    {
        bool Result=false;
        if(WriteRequest==null) return Result;
        // A timeout of 0 means wait forever and skips the started check. Any other value first
        // requires the server to be running.
        if(ConnectionTimeout==0) ConnectionTimeout=Timeout.Infinite;
        else if(!CheckForServerStarted(ConnectionTimeout)) return Result;

        // Clears any leftover request-ready signal before waiting for the server to report that it
        // is listening.
        fRequestReadyEvent.Reset();
        WaitFor(fServerListeningEvent, ConnectionTimeout);

        // Held for the whole exchange. After replying, the server waits on this mutex or
        // request-finished, so an ending client releases it either way. Ownership is granted only
        // when this call creates the named mutex, which is why the release below is wrapped in a
        // catch.
        var evClaimMemory = SharememUtils.ClientMutex(true, fName);
        try {
            // Reset before the request is signalled so the server keeps waiting until this client
            // has read the response.
            fRequestFinishedEvent.Reset();
            Lock(fRequestMutex);
            try {
                fRequestStream.Position=0;
                WriteRequest(fRequestStream);
            }
            finally {
                Unlock(fRequestMutex);
                // Set in the finally block, so the server is woken even if WriteRequest throws.
                fRequestReadyEvent.Set();
            }

            // ReadResponse is only called when response-ready arrived within the timeout and the
            // server mutex stayed held.
            Result=WaitFor(fResponseReadyEvent, ConnectionTimeout);
            if(Result && ReadResponse!=null) {
                Lock(fResponseMutex);
                try {
                    fResponseStream.Position=0;
                    ReadResponse(fResponseStream);
                }
                finally {
                    Unlock(fResponseMutex);
                }
            }
            // Request-ready is manual-reset, so it must be cleared before signalling finished.
            // Otherwise the server's next loop would handle the same request again.
            fRequestReadyEvent.Reset();
            fRequestFinishedEvent.Set();

        }
        finally {
            try {
                evClaimMemory.ReleaseMutex();
            } catch { }
            evClaimMemory.Dispose(); evClaimMemory=null;
        }
        // True only when the response was signalled within the timeout.
        return Result;
    }
}

/// <summary>
/// Server side of the channel. The constructor only claims the server mutex, Start opens the shared
/// objects and launches the handling thread, and Stop ends the thread and disposes everything.
/// </summary>
public class SharedMemServer : SharedMemObject
{
    String fName;
    long fMemSize;

    MemoryMappedFile fRequestMem;
    MemoryMappedFile fResponseMem;
    MemoryMappedViewStream fRequestStream;
    MemoryMappedViewStream fResponseStream;

    Mutex fRequestMutex;
    Mutex fResponseMutex;
    Mutex FServerMutex;

    EventWaitHandle fRequestReadyEvent;
    EventWaitHandle fResponseReadyEvent;
    EventWaitHandle fRequestFinishedEvent;
    EventWaitHandle fServerListeningEvent;
    EventWaitHandle fServerStartedEvent;
    EventWaitHandle fTerminateThreadEvent;

    Thread fThread;
    CancellationTokenSource fThreadTerminateTokenSource;
    CancellationToken fThreadTerminateToken;

    public HandleRequestProc OnHandleRequest { get; set; }

    public SharedMemServer(String Name, long MemSize)
    {
        fName=Name;
        // Owned from construction, so clients waiting through WaitFor see it held for as long as
        // this object exists.
        FServerMutex = SharememUtils.ServerMutex(true, fName);
        fMemSize=MemSize;
    }

    void ReleaseServerMutex()
    {
        if(FServerMutex != null) {
            try {
                FServerMutex.ReleaseMutex();
            } catch (ApplicationException) { }
            FServerMutex.Dispose();
            FServerMutex=null;
        }
    }

    ~SharedMemServer()
    {
        ReleaseServerMutex();
    }

    void Terminate()
    {
        // The thread watches this token's wait handle, so cancelling wakes it even while it is
        // blocked waiting for a request.
        fThreadTerminateTokenSource?.Cancel();
    }

    public void Start()
    {
        // Throws when no handler is set. A second Start is ignored, because fRequestMem is only
        // non-null while the server is running.
        if(OnHandleRequest==null) throw new Exception("SharedMemServer: OnHandleRequest not assigned");

        if(fRequestMem!=null) return;   // already started

        fRequestMem = MemoryMappedFile.CreateOrOpen(SharememUtils.RequestFileName(fName), fMemSize);
        fRequestStream = fRequestMem.CreateViewStream();

        fResponseMem = MemoryMappedFile.CreateOrOpen(SharememUtils.ResponseFileName(fName), fMemSize);
        fResponseStream = fResponseMem.CreateViewStream();

        fRequestMutex = new Mutex(false, SharememUtils.RequestMemLockName(fName));
        fResponseMutex = new Mutex(false, SharememUtils.ResponseMemLockName(fName));


        fRequestReadyEvent=SharememUtils.RequestReadyEvent(fName);
        fResponseReadyEvent=SharememUtils.ResponseReadyEvent(fName);
        fRequestFinishedEvent=SharememUtils.RequestFinishedEvent(fName);
        fServerListeningEvent=SharememUtils.ServerListeningEvent(fName);
        fServerStartedEvent=SharememUtils.ServerStartedEvent(fName);
        // A named event, so any process that opens this name and sets it also ends the server
        // loop.
        fTerminateThreadEvent = new EventWaitHandle(false, EventResetMode.ManualReset, fName+"_TerminateThreadEvent");
        fTerminateThreadEvent.Reset();

        fThreadTerminateTokenSource = new CancellationTokenSource();
        fThreadTerminateToken= fThreadTerminateTokenSource.Token;
        fThread=new Thread(Execute);
        fThread.Start();
    }

    public void Stop()
    {
        if(fRequestMem==null) return;   // not started

        // Join waits for the loop to exit before the handles it uses are disposed. Stop leaves the
        // server mutex held.
        Terminate();
        fThread.Join();
        fThread=null;

        fRequestStream.Dispose(); fRequestStream=null;
        fResponseStream.Dispose(); fResponseStream=null;
        fRequestMem.Dispose(); fRequestMem=null;
        fResponseMem.Dispose(); fResponseMem=null;
        fRequestMutex.Dispose(); fRequestMutex=null;
        fResponseMutex.Dispose(); fResponseMutex=null;

        fRequestReadyEvent.Dispose(); fRequestReadyEvent=null;
        fResponseReadyEvent.Dispose(); fResponseReadyEvent=null;
        fRequestFinishedEvent.Dispose(); fRequestFinishedEvent=null;
        fServerListeningEvent.Dispose(); fServerListeningEvent=null;
        fServerStartedEvent.Dispose(); fServerStartedEvent=null;
        fTerminateThreadEvent.Dispose(); fTerminateThreadEvent=null;

        fThreadTerminateTokenSource.Dispose(); fThreadTerminateTokenSource=null;
    }

    void Execute()
    {
        bool bExit=false;

        // Announces the server to CheckForServerStarted; the event is cleared again after the loop
        // ends.
        fServerStartedEvent.Set();

        while(!bExit && !fThreadTerminateToken.IsCancellationRequested) {

            // Response-ready is cleared before listening is set, so a new client cannot see the
            // previous reply as its own.
            fResponseReadyEvent.Reset();
            fServerListeningEvent.Set();

            // Index 0 is a request, while 1 and 2 are the named terminate event and cancellation.
            switch(WaitHandle.WaitAny(new WaitHandle[] { fRequestReadyEvent, fTerminateThreadEvent, fThreadTerminateToken.WaitHandle})) {

                case 0: {
                        // Opened without ownership so it can be waited on below, to learn when the
                        // requesting client is done.
                        Mutex evClaimMemory = SharememUtils.ClientMutex(false, fName);

                        DelayedProcedure DelayedProc=null;
                        fServerListeningEvent.Reset();
                        // The request lock is always taken before the response lock, and released
                        // in reverse order.
                        Lock(fRequestMutex);
                        try {
                            Lock(fResponseMutex);
                            try { 
                                fRequestStream.Position=0;
                                fResponseStream.Position=0;
                                OnHandleRequest(fRequestStream, fResponseStream, ref DelayedProc);
                            }
                            finally {
                                Unlock(fResponseMutex);
                            }
                        }
                        finally {
                            Unlock(fRequestMutex);
                        }
                        fResponseReadyEvent.Set();
                        // DelayedProc is run only after response-ready is set, so the client can
                        // read while it runs.
                        if(DelayedProc != null) DelayedProc();

                        try {
                            // Waits until the client sets request-finished or gives up its claim
                            // mutex. A successful acquisition of the mutex is handed straight back
                            // so the next client can claim it.
                            int rs=WaitHandle.WaitAny(new WaitHandle[] {evClaimMemory, fRequestFinishedEvent});
                            if(rs==0) evClaimMemory.ReleaseMutex();
                        } catch(AbandonedMutexException) {
                        }
                        evClaimMemory.Dispose(); evClaimMemory=null;
                        break;
                    }

                case 1:
                case 2:
                    bExit=true;
                    break;
                default:
                    break;
            }
        }
        // Tells clients calling CheckForServerStarted that the server no longer serves requests.
        fServerStartedEvent.Reset();
    }
}

}
