/*
 * Defines positions within a program storage and the labels that mark them. Each label is tied to
 * one storage. A boundary label has no position of its own: it reads the storage's start or end
 * position each time and has a fixed snap direction. A floating label keeps its own position and a
 * changeable snap direction, and asks the storage to recheck it after each snap change. Only the
 * floating label detaches itself from the storage when disposed.
 */
using System;
using GeneralUtils.STDefLib;
using SyleVia.SDK;

namespace SyleVia.App
{
    //Хранит позиции в программе
    internal struct TNCStoragePos
    {
        public uint Fragment;
        public uint Offset;

        public TNCStoragePos(uint fragment, uint offset)
        {
            Fragment = fragment;
            Offset = offset;
        }
    }

    abstract internal class TNCLabel : INCLabel, IDisposable
    {
        public TNCLabel(TNCStorage Storage)
        {
            this.Storage = Storage;
        }
        public abstract TNCStoragePos Position { get; }

        public abstract NCLabelSnapMode SnapMode { get; set; }
        public abstract void SnapToLeft();
        public abstract void SnapToRight();

        public TNCStorage Storage { get; protected set; }
        public string? Comment { get; set; } = null;
        public object? Data { get; set; } = null;
        public abstract void Dispose();
    };

    internal class TBoundaryNCLabel : TNCLabel
    {
        public TBoundaryNCLabel(TNCStorage Storage, bool isStart) : base(Storage)
        {
            IsStart = isStart;
        }
        public bool IsStart { get; private set; }
        public override TNCStoragePos Position
        {
            // The position is read from the storage on every access rather than copied, so it
            // always follows the storage's current start or end.
            get 
            { 
                if (IsStart)
                    return Storage.StorageStartPos;
                else
                    return Storage.StorageEndPos;
            }
        }

        public override NCLabelSnapMode SnapMode
        {
            get 
            {
                if (IsStart)
                    return NCLabelSnapMode.Left;
                else
                    return NCLabelSnapMode.Right;
            }
            // Assignments are ignored, so the direction depends only on IsStart: left for the
            // start label and right for the end label.
            set { }
        }
        public override void SnapToLeft() { }
        public override void SnapToRight() { }

        public override void Dispose() { }
    };

    internal class TFloatingNCLabel : TNCLabel
    {
        TNCStoragePos fPosition;

        public TFloatingNCLabel(TNCStorage Storage, TNCStoragePos pos) : base(Storage)
        {
            fPosition = pos;
            // The initial left snap is set directly, so CheckLabelSnap is not called during
            // construction.
            SnapMode = NCLabelSnapMode.Left;
        }
        public override TNCStoragePos Position { get { return fPosition; } }

        /// <summary>
        /// Replaces the position without calling CheckLabelSnap.
        /// </summary>
        public void SetPosition(TNCStoragePos value)
        {
            fPosition = value;
        }

        public override NCLabelSnapMode SnapMode { get; set; }
        public override void SnapToLeft() 
        {
            SnapMode = NCLabelSnapMode.Left;
            // The mode is assigned before CheckLabelSnap, so the storage checks the label with its
            // new direction.
            Storage.CheckLabelSnap(this);
        }
        public override void SnapToRight() 
        {
            SnapMode = NCLabelSnapMode.Right;
            Storage.CheckLabelSnap(this);
        }
        public override void Dispose()
        {
            // The null-conditional call plus clearing Storage makes a second Dispose do nothing.
            Storage?.RemoveLabel(this);
            Storage = null!;
        }
    };
}
