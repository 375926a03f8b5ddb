/*
 * Keeps an editable byte sequence, stored as UTF-16 by the string methods, as a doubly linked
 * chain of fragments. The bytes live in a data file (.ncs) and are never moved by edits. The
 * fragment records (links, start offset in the data file, length and stamping data) and a small
 * header live in a memory-mapped file (.mmf) that grows in blocks of 100000 records. Pasting
 * allocates fragments, reusing freed ones before taking new space at the end of the data file, and
 * relinks them. Cutting splits fragments at both ends and moves the cut range onto a free list.
 * Floating labels are positions that are moved whenever fragments are split, freed or appended.
 * Record index 0 is a reserved empty record, and a link of 0 means "none".
 */
using SyleVia.SDK;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace SyleVia.App
{
    partial class TNCStorage : INCStorage, IBinaryNCStorage, ITextNCStorage, IDisposable
    {
        /// <summary>
        /// The header takes 28 bytes: four uint fields at offsets 0 to 15, the long time at 16 and
        /// the record count at 24. Each fragment record takes 25 bytes.
        /// </summary>
        private const int cHeaderSize = 28;
        private const int cFragmentSize = 25;
        /// <summary>
        /// The map grows in steps of this many records.
        /// </summary>
        private const int cFragmentsCountInBlock = 100000;

        /// <summary>
        /// Byte offsets of the header fields in the map. Each property setter below writes to one
        /// of these and keeps the same value in a backing field.
        /// </summary>
        private const int cFirstFragmentOffset = 0;
        private const int cLastFragmentOffset = 4;
        private const int cFirstFreeFragmentOffset = 8;
        private const int cModifiedFragmentOffset = 12;
        private const int cModificationTimeOffset = 16;
        private const int cFragmentsCountOffset = 24;
        private const int cFragmentsOffset = cHeaderSize;

        TNCStorageManager fOwner;
        FileStream fStream;
        int fID;
        string fDataFileName;
        string fMapFileName;
        MemoryMappedFile fMMF;
        MemoryMappedViewAccessor fAccessor;
        /// <summary>
        /// Raw address of the mapped view, acquired after each (re)mapping and released before the
        /// view is disposed.
        /// </summary>
        ulong fPointer;

        TBoundaryNCLabel fStorageStart;
        TBoundaryNCLabel fStorageEnd;
        /// <summary>
        /// Floating labels that the RefreshLabelsOn* methods reposition when the chain changes.
        /// </summary>
        List<TFloatingNCLabel> fLabels;

        //MMF header fields
        uint fFragmentsCount = 0;
        uint fFirstFragment = 0;
        uint fLastFragment = 0;
        uint fFirstFreeFragment = 0;
        uint fModifiedFragment = 0;
        long fModificationTime = 0;

        /// <summary>
        /// Cached length and position of fStream. The length is the high-water mark from which
        /// AllocFragmentsChain hands out new data space. The position lets sequential reads and
        /// writes skip setting Position.
        /// </summary>
        long fStreamLength;
        long fStreamPosition;

        public TNCStorage(TNCStorageManager owner, TNCStorageType storageType, int ID, string tmpFileName)
        {
            fOwner = owner;
            fID = ID;

            // CreateNew on both files makes construction throw if either file already exists.
            fDataFileName = Path.ChangeExtension(tmpFileName, ".ncs");
            StorageType = storageType;
            int bufferSize = 4096;
            // Batch mode uses a 1 MB write buffer; WriteBytes also skips its flush in that mode.
            if (InpCoreSharedData.Singletone.IsBatchMode)
                bufferSize = 1024 * 1024;
            fStream = new FileStream(fDataFileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.Read,bufferSize);

            fMapFileName = Path.ChangeExtension(tmpFileName, ".mmf");
            
            // One block: 28 + 25 * 100000 = 2,500,028 bytes.
            long mapSize = cHeaderSize + cFragmentSize * cFragmentsCountInBlock;

            fMMF = MemoryMappedFile.CreateFromFile(fMapFileName, FileMode.CreateNew,Path.GetFileNameWithoutExtension(fMapFileName), mapSize);
            fAccessor = fMMF.CreateViewAccessor(0, mapSize, MemoryMappedFileAccess.ReadWrite);
            unsafe
            {
                byte* p = null;
                fAccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                fPointer = (ulong)p;
            }

            fLabels = new List<TFloatingNCLabel>();
            Init();
        }

        ~TNCStorage()
        {
            // The finalizer reuses Dispose; the guard inside makes a second call a no-op.
            Dispose();
        }

        public void Dispose()
        {
            // fDataFileName doubles as the "not yet disposed" flag, so DataFileName returns null
            // afterwards.
            if (null != fDataFileName)
            {
                fDataFileName = null;

                fStream.Dispose();
                // The raw pointer is released before the accessor that owns it is disposed.
                fAccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                fAccessor.Dispose();
                fAccessor = null;
                fMMF.Dispose();
                fMMF = null;
                fLabels = null;

                fStorageStart = null;
                fStorageEnd = null;
            }
        }

        /// <summary>
        /// Record 0 is zeroed so that reading index 0 yields an empty fragment with length 0 and no
        /// links. Fragment 1 is created empty and stamped to serve as both first and last. As a
        /// result, LastFragment is nonzero from the start.
        /// </summary>
        void Init()
        {
            FragmentsCount = 1;
            SetFragment(0, default(TNCFileFragment));
            uint fragment = CreateNewFragment(0, 0, 0, 0, default(TNCFileFragmentData), true);
            FirstFragment = fragment; LastFragment = fragment;
            FirstFreeFragment = 0;
            ModifiedFragment = 0;
            fStorageStart = new TBoundaryNCLabel(this, true);
            fStorageEnd = new TBoundaryNCLabel(this, false);
        }

        /// <summary>
        /// Grows the map just before a record past the current capacity is created. Example: with
        /// FragmentsCount 100000, fragmentsCount is 100001, blockIndex is 1 and the remainder is 1.
        /// The map is reopened with 2 blocks, 28 + 25 * 100000 * 2 = 5,000,028 bytes. The next
        /// growth happens at 200000.
        /// </summary>
        unsafe void CheckResizeMMF()
        {
            uint fragmentsCount = FragmentsCount + 1;
            uint blockIndex = fragmentsCount / cFragmentsCountInBlock;
            if (blockIndex > 0 && fragmentsCount % cFragmentsCountInBlock == 1)
            {
                // The view is flushed and the pointer released before disposal. The same file is
                // then reopened with FileMode.Open, so existing records are kept and only capacity
                // is added.
                fAccessor.Flush();
                fAccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                fAccessor.Dispose();
                fPointer = 0;
                fAccessor = null;
                fMMF.Dispose();
                fMMF = null;

                blockIndex++;
                long mapSize = cHeaderSize + cFragmentSize * cFragmentsCountInBlock * blockIndex;
                fMMF = MemoryMappedFile.CreateFromFile(fMapFileName, FileMode.Open, Path.GetFileNameWithoutExtension(fMapFileName), mapSize);
                fAccessor = fMMF.CreateViewAccessor(0, mapSize, MemoryMappedFileAccess.ReadWrite);
                byte* p = null;
                fAccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref p);
                fPointer = (ulong)p;
            }
        }

        public string DataFileName => fDataFileName;

        /// <summary>
        /// A record sits at 28 + index * 25; for example, index 3 starts at byte 103.
        /// </summary>
        TNCFileFragment GetFragment_(uint index)
        {
            TNCFileFragment result;
            fAccessor.Read(cFragmentsOffset + index * cFragmentSize, out result);
            return result;
        }

        void SetFragment(uint index, TNCFileFragment value)
        {
            fAccessor.Write(cFragmentsOffset + index * cFragmentSize, ref value);
        }

        /// <summary>
        /// These getters return the cached field only, so the map and the field stay equal only
        /// while all writes go through the setters.
        /// </summary>
        uint FragmentsCount
        {
            get => fFragmentsCount;
            set
            {
                this.GetMapRef<uint>(cFragmentsCountOffset) = value;
                fFragmentsCount = value;
            }
        }

        uint FirstFragment
        {
            get => fFirstFragment;
            set
            {
                this.GetMapRef<uint>(cFirstFragmentOffset) = value;
                fFirstFragment = value;
            }
        }

        uint LastFragment
        {
            get => fLastFragment;
            set
            {
                this.GetMapRef<uint>(cLastFragmentOffset) = value;
                fLastFragment = value;
            }
        }

        uint FirstFreeFragment
        {
            get => fFirstFreeFragment;
            set
            {
                this.GetMapRef<uint>(cFirstFreeFragmentOffset) = value;
                fFirstFreeFragment = value;
            }
        }

        uint ModifiedFragment
        {
            get => fModifiedFragment;
            set
            {
                this.GetMapRef<uint>(cModifiedFragmentOffset) = value;
                fModifiedFragment = value;
            }
        }

        long ModificationTime
        {
            get => fModificationTime;
            set
            {
                this.GetMapRef<long>(cModificationTimeOffset) = value;
                fModificationTime = value;
            }
        }

        /// <summary>
        /// Writes the fragment and time as one struct at offset 12, directly into the map. It does
        /// not go through the ModifiedFragment and ModificationTime setters, so their backing
        /// fields are not changed.
        /// </summary>
        void SetModified(uint fragment, long time)
        {
            ref TFragmentModification mod = ref this.GetMapRef<TFragmentModification>(cModifiedFragmentOffset);
            mod.Fragment = fragment; mod.Time = time;
        }

        /// <summary>
        /// Appends a record at index FragmentsCount after any needed growth. Length is stored as
        /// ushort, so callers keep each fragment at 65535 bytes or less. With mark set, the record
        /// is stamped by MarkFragment.
        /// </summary>
        uint CreateNewFragment(uint prev, uint next, long startPos, int length, TNCFileFragmentData data, bool mark)
        {
            CheckResizeMMF();

            uint index = FragmentsCount; FragmentsCount = index + 1;
            ref TNCFileFragment fragment = ref GetFragmentRef(index);
            fragment.PrevFragment = prev; fragment.NextFragment = next;
            fragment.StartPos = startPos; fragment.Length = (ushort)length;
            fragment.Data = data;
            if (mark)
                MarkFragment(index);
            return index;
        }

        /// <summary>
        /// Returns the fragment that begins at offset. An offset of 0 returns the fragment itself.
        /// An offset inside it returns a new right part. An offset at or past its end returns its
        /// next link, which may be 0. Example: length 30 starting at 1000, split at 12, leaves the
        /// left part at length 12 and creates a right part starting at 1012 with length 18.
        /// </summary>
        uint DivideFragment(uint fragment, int offset)
        {
            ref TNCFileFragment pFragment = ref GetFragmentRef(fragment);
            if (0 == offset)
                return fragment;
            else if (offset < pFragment.Length)
            {
                uint newFragment = CreateNewFragment(fragment, pFragment.NextFragment, pFragment.StartPos + offset, pFragment.Length - offset, pFragment.Data, true);
                // The reference is taken again because CreateNewFragment may have remapped the
                // file in CheckResizeMMF.
                pFragment = ref GetFragmentRef(fragment);
                pFragment.NextFragment = newFragment;
                pFragment.Length = (ushort)offset;
                RefreshLabelsOnDivideFragment(new TNCStoragePos(fragment, (uint)offset), newFragment, 0);
                return newFragment;
            }
            else
                return pFragment.NextFragment;
        }

        /// <summary>
        /// Returns the head of a detached chain totalling size bytes, or 0 when size is not
        /// positive. Free fragments are consumed first, from the head of the free list; any
        /// shortfall is taken as new space at the end of the data file.
        /// </summary>
        uint AllocFragmentsChain(int size)
        {
            uint result = 0;

            if (size <= 0)
                return result;

            uint prev = 0;
            ref TNCFileFragment prevFragment = ref TNCFileFragment.Empty;

            uint index = FirstFreeFragment;
            while (index > 0 && size > 0)
            {
                ref TNCFileFragment pFragment = ref GetFragmentRef(index);
                uint fragment = index;
                // A free fragment longer than needed is split. Its left part is taken, and the
                // right part becomes the new free-list head with no previous link.
                if (pFragment.Length > size)
                {
                    index = DivideFragment(index, size);
                    pFragment = ref GetFragmentRef(index);
                    pFragment.PrevFragment = 0;
                    ref TNCFileFragment pCurrFragment = ref GetFragmentRef(fragment);
                    pCurrFragment.PrevFragment = prev; pCurrFragment.NextFragment = 0;
                    if (0 == prev)
                        result = fragment;
                    else
                        GetFragmentRef(prev).NextFragment = fragment;
                    prev = fragment;
                    prevFragment = ref pCurrFragment;
                    size = 0;
                }
                else
                {
                    // The whole free fragment is taken; its successor, if any, becomes the new
                    // free-list head.
                    TNCFileFragment oldFragment = pFragment;
                    index = pFragment.NextFragment;
                    if (index > 0)
                    {
                        pFragment = ref GetFragmentRef(index);
                        pFragment.PrevFragment = 0;
                    }
                    if (0 == prev)
                        result = fragment;
                    else
                        prevFragment.NextFragment = fragment;
                    GetFragmentRef(fragment).PrevFragment = prev;
                    prev = fragment;
                    // This refers to the mapped record, so the NextFragment link written through
                    // it later reaches the map.
                    prevFragment = ref GetFragmentRef(fragment);
                    prevFragment.NextFragment = 0;
                    size -= oldFragment.Length;
                }
                FirstFreeFragment = index;
            }

            // New space starts at fStreamLength. That value is not advanced here; WriteToStream
            // raises it only when bytes are written into the range.
            long streamPos = fStreamLength;
            while (size > 0)
            {
                // Fragments are capped at 65535 bytes. Example: 100000 bytes with an empty free
                // list gives fragments of 65535 at offset 0 and 34465 at offset 65535.
                int length = Math.Min(size, ushort.MaxValue);
                uint newFragment = CreateNewFragment(prev, 0, streamPos, length, default(TNCFileFragmentData), false);
                if (0 == prev)
                    result = newFragment;
                else
                    GetFragmentRef(prev).NextFragment = newFragment;
                prev = newFragment;
                streamPos += length;
                size -= length;
            }

            // Stamps the whole chain, including reused free fragments that were not stamped when
            // taken.
            MarkFragments(result);

            return result;
        }

        /// <summary>
        /// Copies the current project, file and command from the shared singleton into the record,
        /// and records it as the last modified fragment with the current tick count. It returns the
        /// next link so MarkFragments can walk a chain; fragment 0 is skipped and yields 0.
        /// </summary>
        uint MarkFragment(uint fragment)
        {
            if (0 == fragment)
                return 0;

            ref TNCFileFragment pFragment = ref GetFragmentRef(fragment);
            InpCoreSharedData shared = InpCoreSharedData.Singletone;
            pFragment.Data.CLDProject = (byte)shared.CLDProjectTag;
            pFragment.Data.CLDFile = (short)shared.TranslatingCLDFile;
            pFragment.Data.CLDCommand = shared.TranslatingCLDCommand;
            SetModified(fragment, Environment.TickCount64);

            return pFragment.NextFragment;
        }

        void MarkFragments(uint startFragment)
        {
            uint index = startFragment;
            while (index > 0)
                index = MarkFragment(index);
        }

        /// <summary>
        /// Unlinks start..end from the live chain and patches the neighbours, or FirstFragment and
        /// LastFragment at the edges. It then appends the range to the tail of the free list and
        /// moves any labels inside it onto the neighbours. Either index being 0 makes it a no-op.
        /// </summary>
        void FreeFragmentsChain(uint startFragment, uint endFragment)
        {
            if (0 == startFragment || 0 == endFragment)
                return;

            uint leftSnap = GetFragmentRef(startFragment).PrevFragment;
            uint rightSnap = GetFragmentRef(endFragment).NextFragment;
            if (0 == leftSnap)
                FirstFragment = rightSnap;
            else
                GetFragmentRef(leftSnap).NextFragment = rightSnap;
            if (0 == rightSnap)
                LastFragment = leftSnap;
            else
                GetFragmentRef(rightSnap).PrevFragment = leftSnap;

            //Insert fragments to common free fragments list
            uint firstFree = FirstFreeFragment;
            uint lastFree = firstFree;
            while (0 != firstFree)
            {
                lastFree = firstFree;
                firstFree = GetFragmentRef(firstFree).NextFragment;
            }
            if (0 != lastFree)
            {
                ref TNCFileFragment pFragment = ref GetFragmentRef(lastFree);
                ref TNCFileFragment pStartFragment = ref GetFragmentRef(startFragment);
                pFragment.NextFragment = startFragment;
                pStartFragment.PrevFragment = lastFree;
            }
            else
            {
                FirstFreeFragment = startFragment;
                GetFragmentRef(startFragment).PrevFragment = 0;
            }
            // Terminates the freed range so the free list ends at endFragment.
            GetFragmentRef(endFragment).NextFragment = 0;

            RefreshLabelsOnFreeFragments(startFragment, endFragment, leftSnap, rightSnap);
        }

        public TNCStorageType StorageType { get; internal set; }

        public int ID => fID;

        public TNCFile NCFile { get; set; }

        public TNCStoragePos StorageStartPos
        {
            get
            {
                TNCStoragePos result; result.Fragment = FirstFragment; result.Offset = 0;
                return result;
            }
        }

        public TNCStoragePos StorageEndPos
        {
            get
            {
                // The end position is the last fragment at offset equal to its length.
                TNCStoragePos result; result.Fragment = LastFragment;
                if (result.Fragment > 0)
                {
                    ref TNCFileFragment fragment = ref GetFragmentRef(result.Fragment);
                    result.Offset = fragment.Length;
                }
                else
                    result.Offset = 0;
                return result;
            }
        }

        public INCLabel StorageStart => fStorageStart;

        public INCLabel StorageEnd => fStorageEnd;

        /// <summary>
        /// A Left-snapping label at offset 0 moves to the end of the previous fragment. A
        /// Right-snapping label at a fragment's end moves to the start of the next one. This keeps
        /// each label attached to the side it snaps to when fragments are later split or freed.
        /// </summary>
        public void CheckLabelSnap(TFloatingNCLabel label)
        {
            if (null == label || 0 == label.Position.Fragment)
                return;

            ref TNCFileFragment fragment = ref GetFragmentRef(label.Position.Fragment);
            if (0 == label.Position.Offset && label.SnapMode == NCLabelSnapMode.Left)
            {
                if (fragment.PrevFragment > 0)
                {
                    ref TNCFileFragment prevFragment = ref GetFragmentRef(fragment.PrevFragment);
                    label.SetPosition(new TNCStoragePos(fragment.PrevFragment, prevFragment.Length));  //Snap label to the right side of prev. fragment
                }
            }
            else if (label.Position.Offset == fragment.Length && label.SnapMode == NCLabelSnapMode.Right)
            {
                if (fragment.NextFragment > 0)
                    label.SetPosition(new TNCStoragePos(fragment.NextFragment, 0)); //Snap label to the left side of next fragment
            }
        }

        public INCLabel AddLabel(INCLabel label, int byteOffset)
        {
            // The new floating label copies the given label's position. The returned label is the
            // one RemoveLabel expects.
            TFloatingNCLabel newLabel = new(this, (label as TNCLabel).Position);
            CheckLabelSnap(newLabel);
            fLabels.Add(newLabel);
            return newLabel;
        }

        public void RemoveLabel(INCLabel label)
        {
            // Labels that are not floating labels are ignored.
            TFloatingNCLabel newLabel = label as TFloatingNCLabel;
            if (null != newLabel)
                fLabels.Remove(newLabel);
        }

        /// <summary>
        /// Copies the chain in link order into FileName. The stored UTF-16 bytes are re-encoded
        /// unless encoding is null or Encoding.Unicode. An empty storage (FirstFragment 0) writes
        /// nothing, not even an empty file.
        /// </summary>
        public void SaveToFile(string FileName, Encoding encoding)
        {
            if (0 == FirstFragment)
                return;
            try
            {
                // Flushing first lets the separate read handle below see every buffered byte. That
                // handle shares ReadWrite because fStream still holds write access.
                fStream.Flush();

                string path = Path.GetDirectoryName(FileName);
                if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                    Directory.CreateDirectory(path);

                int bufferSize = 10 * 1024 * 1024;
                using (FileStream srcFile = new FileStream(fDataFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    long filePos = 0;
                    using (FileStream dstFile = new(FileName, FileMode.Create))
                    {
                        using (BufferedStream buffer = new(dstFile, bufferSize))
                        {
                            // The encoding's preamble, if it has one, is written before any
                            // content.
                            if (null != encoding && !encoding.Preamble.IsEmpty)
                                buffer.Write(encoding.Preamble);

                            var srcBytes = new byte[bufferSize];
                            var srcChars = new char[bufferSize];

                            uint fragIndex = FirstFragment;
                            while (fragIndex > 0)
                            {
                                ref TNCFileFragment fragment = ref GetFragmentRef(fragIndex);
                                // The source is repositioned only when a fragment does not
                                // continue where the previous one ended.
                                if (fragment.StartPos != filePos)
                                {
                                    srcFile.Position = fragment.StartPos;
                                    filePos = fragment.StartPos;
                                }
                                int fragCount = fragment.Length;
                                while (fragCount > 0)
                                {
                                    int count;
                                    if (fragCount > bufferSize)
                                        count = bufferSize;
                                    else
                                        count = fragCount;
                                    srcFile.Read(srcBytes, 0, fragCount);
                                    filePos += fragCount;
                                    int dstCount;
                                    if (null != encoding && !ReferenceEquals(encoding, Encoding.Unicode))
                                    {
                                        int charsCount = Encoding.Unicode.GetChars(srcBytes, 0, fragCount, srcChars, 0);
                                        dstCount = encoding.GetBytes(srcChars, 0, charsCount, srcBytes, 0);
                                    }
                                    else
                                        dstCount = count;

                                    buffer.Write(srcBytes, 0, dstCount);
                                    fragCount -= count;
                                }
                                fragIndex = fragment.NextFragment;
                            }
                            buffer.Flush();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller cannot tell a partial file
                // from a complete one.
                Log.Exception(ex);
            }
        }

        public void Flush()
        {
            if (null != fStream)
                fStream.Flush();
        }

        /// <summary>
        /// Right-snapping labels sitting exactly at the old end move to the end of the new last
        /// fragment. The new fragment's record is looked up once, on the first match.
        /// </summary>
        void RefreshLabelsOnAppend(TNCStoragePos prevLastPos, uint newLastFragment)
        {
            uint lastFragment = 0;
            ref TNCFileFragment fragment = ref TNCFileFragment.Empty;

            for (int i = 0; i < fLabels.Count; i++)
            {
                TFloatingNCLabel label = fLabels[i];
                if (label.Position.Fragment == prevLastPos.Fragment && label.Position.Offset == prevLastPos.Offset &&
                    label.SnapMode == NCLabelSnapMode.Right)
                {
                    if (0 == lastFragment)
                    {
                        lastFragment = newLastFragment;
                        fragment = ref GetFragmentRef(newLastFragment);
                    }
                    label.SetPosition(new TNCStoragePos(newLastFragment, fragment.Length));
                }
            }
        }

        /// <summary>
        /// Labels in the divided fragment that lie past the split, or exactly on it when they snap
        /// Right, move onto the right part with their offset reduced. Example: a split at 10 moves
        /// a label at 15 to offset 5 in newRightFragment. With no right part but an inserted chain,
        /// they move to the end of that chain.
        /// </summary>
        void RefreshLabelsOnDivideFragment(TNCStoragePos divPos, uint newRightFragment, uint insertingFragment)
        {
            for (int i = 0; i < fLabels.Count; i++)
            {
                TFloatingNCLabel label = fLabels[i];
                if (label.Position.Fragment == divPos.Fragment)
                {
                    if ((label.Position.Offset == divPos.Offset && label.SnapMode == NCLabelSnapMode.Right) || label.Position.Offset > divPos.Offset)
                    {
                        if (newRightFragment > 0)
                            label.SetPosition(new TNCStoragePos(newRightFragment, label.Position.Offset - divPos.Offset));
                        else if (insertingFragment > 0)
                        {
                            // Walks the inserted chain to its last fragment, whose end becomes the
                            // label position.
                            uint lastFragment = insertingFragment;
                            ref TNCFileFragment fragment = ref TNCFileFragment.Empty;
                            while (true)
                            {
                                fragment = ref GetFragmentRef(lastFragment);
                                if (0 == fragment.NextFragment)
                                    break;
                                lastFragment = fragment.NextFragment;
                            }
                            label.SetPosition(new TNCStoragePos(lastFragment, fragment.Length));
                        }
                    }
                }
            }
        }

        void RefreshLabelsOnFreeFragments(uint startFragment, uint endFragment, uint newLeftSnapFragment, uint newRightSnapFragment)
        {
            if(fLabels.Count < 1)
                return;

            // If the left neighbour is 0, reading record 0 gives length 0, so left-snapping labels
            // land at offset 0 of fragment 0.
            uint newLeftOffset = GetFragmentRef(newLeftSnapFragment).Length;
            uint fragIndex = startFragment;
            while (fragIndex > 0)
            {
                for (int i = 0; i < fLabels.Count; i++)
                {
                    TFloatingNCLabel label = fLabels[i];
                    if (label.Position.Fragment == fragIndex)
                    {
                        if (label.SnapMode == NCLabelSnapMode.Left)
                            label.SetPosition(new TNCStoragePos(newLeftSnapFragment, newLeftOffset));
                        else
                            label.SetPosition(new TNCStoragePos(newRightSnapFragment, 0));
                    }
                }
                if(fragIndex == endFragment)
                    break;
                fragIndex = GetFragmentRef(fragIndex).NextFragment;
            }
        }

        /// <summary>
        /// Moves pos by byteCount across fragments, forward or backward. When the chain's end or
        /// start is reached first, the unmoved remainder is left in byteCount. Example with
        /// fragments A(10) and B(20): from (A,4), moving 10 bytes passes 6 in A and lands at (B,4);
        /// moving -10 from (B,4) passes 4 and lands at (A,4).
        /// </summary>
        public TNCStoragePos SeekBytes(TNCStoragePos pos, ref int byteCount)
        {
            TNCStoragePos result = pos;

            // Position 0 is returned unchanged, and byteCount is left untouched.
            if (0 == pos.Fragment)
                return result;

            uint fragIndex = pos.Fragment;
            int offset = (int)pos.Offset;

            if (byteCount > 0)
            {
                while (byteCount > 0)
                {
                    ref TNCFileFragment fragment = ref GetFragmentRef(fragIndex);
                    // A move that ends exactly at a fragment's end goes on to offset 0 of the next
                    // fragment, if there is one.
                    if (byteCount < fragment.Length - offset)
                    {
                        offset += byteCount;
                        byteCount = 0;
                    }
                    else
                    {
                        byteCount -= (fragment.Length - offset);
                        if (fragment.NextFragment > 0)
                        {
                            offset = 0;
                            fragIndex = fragment.NextFragment;
                        }
                        else
                        {
                            // At the chain end, the position stays at the last fragment's end and
                            // the loop stops with the remainder still in byteCount.
                            offset = fragment.Length;
                            break;
                        }
                    }
                }
            }
            else if (byteCount < 0)
            {
                while (byteCount < 0)
                {
                    ref TNCFileFragment fragment = ref GetFragmentRef(fragIndex);
                    if (-byteCount < offset)
                    {
                        offset += byteCount;
                        byteCount = 0;
                    }
                    else
                    {
                        byteCount += offset;
                        if (fragment.PrevFragment > 0)
                        {
                            offset = fragment.Length;
                            fragIndex = fragment.PrevFragment;
                        }
                        else
                        {
                            offset = 0;
                            break;
                        }
                    }
                }
            }
            result.Fragment = fragIndex;
            result.Offset = (uint)offset;
            return result;
        }

        /// <summary>
        /// Allocates a chain for b, links it after LastFragment, moves end labels, then writes the
        /// bytes. Everything runs under the shared singleton lock, and an empty array does nothing.
        /// </summary>
        public void AppendBytes(byte[] b)
        {
            if (0 == b.Length)
                return;

            InpCoreSharedData.Singletone.Lock();
            try
            {
                int byteCount = b.Length;
                uint newFragment = AllocFragmentsChain(byteCount);
                // FirstFragment is 0 only after everything has been cut, because Init always
                // leaves an empty first fragment.
                if (0 == FirstFragment)
                    FirstFragment = newFragment;
                // Seeking b.Length bytes from the chain head gives the new end, which is the last
                // fragment's end because the chain holds exactly that many bytes.
                TNCStoragePos newLastPos = SeekBytes(new TNCStoragePos(newFragment, 0), ref byteCount);
                if (0 != LastFragment)
                {
                    uint lastFragment = LastFragment;
                    ref TNCFileFragment pLastFragment = ref GetFragmentRef(lastFragment);
                    // Labels are moved using the old end position, before the new chain is linked
                    // after it.
                    RefreshLabelsOnAppend(new TNCStoragePos(lastFragment, pLastFragment.Length), newLastPos.Fragment);
                    pLastFragment.NextFragment = newFragment;
                    GetFragmentRef(newFragment).PrevFragment = lastFragment;
                }
                LastFragment = newLastPos.Fragment;

                WriteBytes(new TNCStoragePos(newFragment, 0), b);
            }
            finally
            {
                InpCoreSharedData.Singletone.Unlock();
            }
        }

        public void PasteBytes(INCLabel pos, byte[] b)
        {
            PasteBytes((pos as TNCLabel).Position, b);
        }

        /// <summary>
        /// Inserts b at pos by allocating a chain and splicing it between a left and a right
        /// neighbour. Offset 0 inserts before pos.Fragment, an offset equal to its length inserts
        /// after it, and any other offset splits the fragment first. The bytes are written last,
        /// under the shared lock.
        /// </summary>
        public void PasteBytes(TNCStoragePos pos, byte[] b)
        {
            if (0 == b.Length)
                return;

            InpCoreSharedData.Singletone.Lock();
            try
            {
                int byteCount = b.Length;
                uint newFragment = AllocFragmentsChain(byteCount);
                TNCStoragePos newLastPos = SeekBytes(new TNCStoragePos(newFragment, 0), ref byteCount);

                if (0 == FirstFragment)
                {
                    FirstFragment = newFragment; LastFragment = newLastPos.Fragment;
                }
                else if (pos.Fragment != 0)
                {
                    uint fragment = pos.Fragment;
                    ref TNCFileFragment pFragment = ref GetFragmentRef(fragment);
                    // An offset beyond this fragment's length is turned into a real position by
                    // seeking from pos.
                    if (pos.Offset > pFragment.Length)
                    {
                        int offset = (int)pos.Offset;
                        pos = SeekBytes(pos, ref offset);
                    }
                    uint leftSnap = 0; uint rightSnap = 0;
                    if (0 == pos.Offset)
                    {
                        leftSnap = pFragment.PrevFragment;
                        rightSnap = fragment;
                        RefreshLabelsOnDivideFragment(pos, rightSnap, newFragment);
                    }
                    else if (pos.Offset == pFragment.Length)
                    {
                        leftSnap = fragment;
                        rightSnap = pFragment.NextFragment;
                        RefreshLabelsOnDivideFragment(pos, rightSnap, newFragment);
                    }
                    else
                    {
                        leftSnap = fragment;
                        // DivideFragment also moves the labels after the split point onto the
                        // right part.
                        rightSnap = DivideFragment(fragment, (int)pos.Offset);
                    }
                    // With no left neighbour, the new chain becomes the head of the storage.
                    if (0 == leftSnap)
                    {
                        FirstFragment = newFragment;
                        GetFragmentRef(newFragment).PrevFragment = 0;
                    }
                    else
                    {
                        GetFragmentRef(leftSnap).NextFragment = newFragment;
                        GetFragmentRef(newFragment).PrevFragment = leftSnap;
                    }
                    // With no right neighbour, the end of the new chain becomes LastFragment.
                    if (0 == rightSnap)
                        LastFragment = newLastPos.Fragment;
                    else
                    {
                        GetFragmentRef(rightSnap).PrevFragment = newLastPos.Fragment;
                        GetFragmentRef(newLastPos.Fragment).NextFragment = rightSnap;
                    }
                }

                WriteBytes(new TNCStoragePos(newFragment, 0), b);
            }
            finally
            {
                InpCoreSharedData.Singletone.Unlock();
            }
        }

        public byte[] ReadBytes(INCLabel pos, int byteCount)
        {
            return ReadBytes((pos as TNCLabel).Position, byteCount);
        }

        /// <summary>
        /// Copies byteCount bytes starting at pos into a new array; a count of 0 returns null. If
        /// the chain ends early, the rest of the array stays zero.
        /// </summary>
        public byte[] ReadBytes(TNCStoragePos pos, int byteCount)
        {
            if (0 == byteCount)
                return null;

            var buf = new byte[byteCount];

            uint fragIndex = pos.Fragment;
            int offset = (int)pos.Offset;

            ref TNCFileFragment fragment = ref GetFragmentRef(fragIndex);
            // An offset past this fragment's end is resolved by seeking from the fragment start.
            if (offset > fragment.Length)
            {
                TNCStoragePos seekPos = SeekBytes(new TNCStoragePos(fragIndex, 0), ref offset);
                fragIndex = seekPos.Fragment; offset = (int)seekPos.Offset;
            }

            int bufOffset = 0;
            while (byteCount > 0)
            {
                ref TNCFileFragment pFragment = ref GetFragmentRef(fragIndex);
                if (byteCount < pFragment.Length - offset)
                {
                    ReadFromStream(pFragment.StartPos + offset, buf, bufOffset, byteCount);

                    bufOffset += byteCount;
                    offset += byteCount;
                    byteCount = 0;
                }
                else
                {
                    ReadFromStream(pFragment.StartPos + offset, buf, bufOffset, pFragment.Length - offset);

                    bufOffset += pFragment.Length - offset;
                    byteCount -= pFragment.Length - offset;
                    if (pFragment.NextFragment > 0)
                    {
                        offset = 0;
                        fragIndex = pFragment.NextFragment;
                    }
                    else
                    {
                        offset = pFragment.Length;
                        break;
                    }
                }
            }

            return buf;
        }

        /// <summary>
        /// Extends the data file when writing begins beyond its current end, and keeps the cached
        /// length at the highest byte written.
        /// </summary>
        void WriteToStream(long position, byte[] b, int offset, int count)
        {
            if (fStreamLength < position)
            {
                fStream.SetLength(position);
                fStreamLength = position;
            }

            if(position != fStreamPosition)
            {
                fStream.Position = position;
                fStreamPosition = position;
            }

            fStream.Write(b, offset, count);
            fStreamPosition += count;
            if (fStreamPosition > fStreamLength)
                fStreamLength = fStreamPosition;
        }

        /// <summary>
        /// Sets Position only when the read does not follow the last one.
        /// </summary>
        void ReadFromStream(long position, byte[] b, int offset, int count)
        {
            if (position != fStreamPosition)
            {
                fStream.Position = position;
                fStreamPosition = position;
            }

            fStream.Read(b, offset, count);
            fStreamPosition += count;
        }

        /// <summary>
        /// Overwrites existing bytes along the chain from pos without allocating. It returns how
        /// many bytes were written, which is fewer than b.Length when the chain ends first; null or
        /// empty input returns 0.
        /// </summary>
        public int WriteBytes(TNCStoragePos pos, byte[] b)
        {
            if (null == b || 0 == b.Length)
                return 0;

            int byteCount = b.Length;
            uint fragIndex = pos.Fragment;
            int offset = (int)pos.Offset;

            ref TNCFileFragment fragment = ref GetFragmentRef(fragIndex);
            if (offset > fragment.Length)
                fragIndex = SeekBytes(pos, ref offset).Fragment;

            int bInd = 0;
            while (byteCount > 0)
            {
                ref TNCFileFragment pFragment = ref GetFragmentRef(fragIndex);
                if (byteCount < pFragment.Length - offset)
                {
                    WriteToStream(pFragment.StartPos+offset, b, bInd, byteCount);

                    bInd += byteCount;
                    offset += byteCount;
                    byteCount = 0;
                }
                else
                {
                    WriteToStream(pFragment.StartPos + offset, b, bInd, pFragment.Length - offset);

                    bInd += pFragment.Length - offset;
                    byteCount -= pFragment.Length - offset;
                    if (pFragment.NextFragment > 0)
                    {
                        offset = 0;
                        fragIndex = pFragment.NextFragment;
                    }
                    else
                    {
                        offset = pFragment.Length;
                        break;
                    }
                }
            }
            // Outside batch mode every write is flushed.
            if (!InpCoreSharedData.Singletone.IsBatchMode)
                fStream.Flush();
            return bInd;
        }

        public byte[] CutBytes(INCLabel pos, int byteCount)
        {
            return CutBytes((pos as TNCLabel).Position, byteCount);
        }

        /// <summary>
        /// Reads the range first so it can be returned, then splits at both ends and frees the
        /// whole fragments between them. Example: cutting 5 at (F,3) with F of length 10 splits F
        /// into F(3) and G(7). The seek from (F,3) crosses F's remaining 0 bytes and lands at
        /// (G,5). G is split there, and G alone is freed.
        /// </summary>
        public byte[] CutBytes(TNCStoragePos pos, int byteCount)
        {
            byte[] b = ReadBytes(pos, byteCount);

            InpCoreSharedData.Singletone.Lock();
            try
            {
                int bCount = byteCount;
                TNCStoragePos startPos; startPos.Fragment = DivideFragment(pos.Fragment, (int)pos.Offset); startPos.Offset = 0;
                TNCStoragePos endPos = SeekBytes(pos, ref bCount);
                DivideFragment(endPos.Fragment, (int)endPos.Offset);
                // An end at offset 0 means the cut stopped exactly at a fragment start, so the
                // last fragment to free is the one before it.
                if (0 == endPos.Offset)
                    endPos.Fragment = GetFragmentRef(endPos.Fragment).PrevFragment;
                FreeFragmentsChain(startPos.Fragment, endPos.Fragment);
            }
            finally
            {
                InpCoreSharedData.Singletone.Unlock();
            }
            return b;
        }

        /// <summary>
        /// Counts 2 bytes per UTF-16 char and converts the unmoved remainder back to chars; for
        /// example, 5 chars seek 10 bytes.
        /// </summary>
        public TNCStoragePos SeekChars(TNCStoragePos pos, ref int charCount)
        {
            int i = 2 * charCount;
            TNCStoragePos result = SeekBytes(pos, ref i);
            charCount = i / 2;
            return result;
        }

        public void AppendString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return;

            // Stored text is UTF-16LE, 2 bytes per char, which SeekChars and ReadString rely on.
            byte[] b = Encoding.Unicode.GetBytes(s);
            AppendBytes(b);
        }

        /// <summary>
        /// Reads 2 * charCount bytes and decodes them; a count of 0 or less gives an empty string.
        /// Past the chain end, the zero bytes decode as '\0' chars.
        /// </summary>
        public string ReadString(TNCStoragePos pos, int charCount)
        {
            string result = "";
            if (charCount > 0)
            {
                byte[] b = ReadBytes(pos, 2 * charCount);
                result = Encoding.Unicode.GetString(b);
            }
            return result;
        }

        /// <summary>
        /// Reads ahead in 80-char chunks until Environment.NewLine or the storage end, and returns
        /// the text without the newline. pos is a local copy, so the caller's position does not
        /// move.
        /// </summary>
        public string ReadLine(TNCStoragePos pos)
        {
            string result = "";
            bool flag;
            do
            {
                string s = ReadString(pos, 80);
                int i = s.IndexOf(Environment.NewLine);
                if (i >= 0)
                {
                    flag = true;
                    result += s.Substring(0, i);
                }
                else
                {
                    int readCount = s.Length;
                    // When the newline is two chars and a chunk ends with its first char, that
                    // char is held back for the next chunk so the pair is not split.
                    if (Environment.NewLine.Length > 1 && s.EndsWith(Environment.NewLine[0]))
                        readCount--;
                    int charCount = readCount;
                    pos = SeekChars(pos, ref charCount);
                    // Only the chars actually passed by the seek are kept; a nonzero remainder
                    // means the end was reached and the loop stops.
                    result += s.Substring(0, readCount - charCount);
                    flag = charCount > 0;
                }

            } while (!flag);
            return result;
        }

        public void PasteString(TNCStoragePos pos, string s)
        {
            if (string.IsNullOrEmpty(s))
                return;
            byte[] b = Encoding.Unicode.GetBytes(s);
            PasteBytes(pos, b);
        }

        public string CutString(TNCStoragePos pos, int charCount)
        {
            string result = "";
            if (charCount > 0)
            {
                // The cut removes 2 bytes per char; a count of 0 or less cuts nothing and returns
                // an empty string.
                byte[] b = CutBytes(pos, 2 * charCount);
                result = Encoding.Unicode.GetString(b);
            }
            return result;
        }

        public string ReadString(INCLabel pos, int charCount)
        {
            return ReadString((pos as TNCLabel).Position, charCount);
        }

        public string ReadLine(INCLabel pos)
        {
            return ReadLine((pos as TNCLabel).Position);
        }

        public void PasteString(INCLabel pos, string s)
        {
            PasteString((pos as TNCLabel).Position, s);
        }

        public string CutString(INCLabel pos, int charCount)
        {
            return CutString((pos as TNCLabel).Position, charCount);
        }
    }
}
