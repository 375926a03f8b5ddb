using System.Runtime.InteropServices;
using STInpCLDataInterface;

namespace SyleVia.App;

/// Структура, хранящая описание прерывания: индексы внешнего и внутреннего объекта
internal struct CLDataBreakpoint
{
	public int cldFile;
	public int cldCommand;
}

public enum InpCoreState
{
	Initializing,
	Finalizing,
	Idle,
	IntermediateIdle,
	Running,
	Terminated
}

/// <summary>
///     Структура, описывающая опрашиваемое событие логгера
/// </summary>
internal struct InpLogEvent
{
	/// Тип сообщения лога
	public InpLogEventType EventType;

	/// Время регистрации события в логгере
	public DateTime Time;

	/// Текст сообщения
	public string? Msg;

	/// Идентификатор потока, в котором записано событие
	public ushort ThreadID;

	/// Модуль, в котором вызвали логгер
	public string? SrcModule;

	/// Подмодуль, в котором вызвали логгер
	public string? SubModule;
}

/// <summary>
///     Тип сообщения лога
/// </summary>
public enum InpLogEventType
{
	/// <summary>
	/// Each value is a separate bit, so types can be combined into a mask.
	/// </summary>
	Header = 1 << 0,
	Info = 1 << 1,
	Success = 1 << 2,
	Warning = 1 << 3,
	Error = 1 << 4,
	Critical = 1 << 5,
	Exception = 1 << 6,
	Debug = 1 << 7,
	Trace = 1 << 8,
	Done = 1 << 9,
	Custom1 = 1 << 10,
	Custom2 = 1 << 11
}

/// <summary>
///     Структура, хранящая описание фрагмента: размер, позиции фрагментов с информацией об
///     обрабатываемых объектах
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TNCFileFragment
{
	public uint PrevFragment;
	public uint NextFragment;

	public long StartPos;
	public ushort Length;
	public TNCFileFragmentData Data;

	/// <summary>
	/// A StartPos of -1 marks an empty fragment, and zero links mean no neighbours.
	/// </summary>
	public static TNCFileFragment Empty = new() { PrevFragment = 0, NextFragment = 0, StartPos = -1 };
}

/// <summary>
///     Метка времени последней записи граничного фрагмента
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TFragmentModification
{
	/// Индекс граничного фрагмента
	public uint Fragment;

	/// Метка времени последней записи
	public long Time;
}

/// <summary>
///     Структура, хранящая индексы обрабатываемых проектов, файлов, команд
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TNCFileFragmentData
{
	public byte CLDProject;
	public short CLDFile;
	public int CLDCommand;
}

/// <summary> Метод, предоставляющий интерфейс для работы с FCLData </summary>
internal delegate IInpCLDShell TGetInpCLDShell();

/// <summary>
///     Тип стадии запроса прогресса обработки проекта
/// </summary>
internal enum TProgressStage
{
	/// Начало обработки проекта
	StartProject,

	/// Трансляция
	Translation,

	/// Завершение обработки проекта
	FinishProject
}
