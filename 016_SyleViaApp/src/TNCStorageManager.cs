using System.Collections.Generic;
using System.IO;
using GeneralUtils.STDefLib;
using SyleVia.SDK;
using static SyleVia.App.InpCoreSharedData;

//Реализация работы с хранилищем программ управления

namespace SyleVia.App
{
    class TNCStorageManager : INCStorageManager
    {
        public List<TNCStorage> fStorages;
        private string fTmpDir;

        public TNCStorageManager(string tmpDir)
        {
            fTmpDir = tmpDir;
            fStorages = new List<TNCStorage>();
            // Constructing a manager replaces the process-wide TNCFilesManager.Singletone; only
            // one manager can be active at a time.
            TNCFilesManager.Singletone = new TNCFilesManager(this);
        }
        /// <summary>
        /// The finalizer clears the shared singleton only if it still belongs to this manager.
        /// </summary>
        ~TNCStorageManager()
        {
            if (TNCFilesManager.Singletone?.StorageManager == this)
                TNCFilesManager.Singletone = null;
            fStorages.Clear();
        }

        private int IndexOfStorageID(int id)
        {
            for (int i = 0; i < fStorages.Count; i++)
            {
                if (fStorages[i].ID == id)
                    return i;
            }
            return -1;
        }

        public string MakeUniqueFileName()
        {
            // Path.GetRandomFileName gives a random 8.3 name, and no file is created here, so
            // uniqueness rests on chance.
            return Path.Combine(fTmpDir, Path.GetRandomFileName());
        }

        /// <summary>
        /// The next free ID is taken from the shared NCFileCount, and the count is raised only
        /// after every attribute for that ID has been set. Storages and external files therefore
        /// share one ID sequence.
        /// </summary>
        private TNCStorage CreateStorage(TNCStorageType storageType)
        {
            string fullDataFileName = MakeUniqueFileName();
            int id = InpCoreSharedData.Singletone.NCFileCount;
            TNCStorage newStorage = new TNCStorage(this, storageType, id, fullDataFileName);
            fStorages.Add(newStorage);
            // The temporary name registered here is the storage's DataFileName, which may differ
            // from the path handed to the constructor.
            InpCoreSharedData.Singletone.SetNCFileTmpName(id, newStorage.DataFileName);

            // The output name is registered only when the storage created an NCFile.
            if (newStorage.NCFile != null)
                InpCoreSharedData.Singletone.SetNCFileOutputName(id, newStorage.NCFile.OutputFileName);
            InpCoreSharedData.Singletone.SetNCFileIsBinary(id, storageType == TNCStorageType.Binary);
            InpCoreSharedData.Singletone.SetNCFileDescription(id, ""); //Пусто для того чтобы выбиралось описание по умолчанию.
            InpCoreSharedData.Singletone.NCFileCount = id + 1;

            return newStorage;
        }

        //Создаёт новое (пустое) хранилище в бинарном формате и
        //возвращает его идентификатор
        public IBinaryNCStorage CreateNewBinaryStorage()
        {
            return CreateStorage(TNCStorageType.Binary);
        }

        //Создаёт новое (пустое) хранилище в текстовом формате и
        //возвращает его идентификатор
        public ITextNCStorage CreateNewTextStorage()
        {
            return CreateStorage(TNCStorageType.Text);
        }

        //Добавляет новый файл, для которого не создаётся хранилище.
        //Этот файл будет использован для экспорта данных управляющей
        //программы при экспорте внешних программ. Возвращает его
        //идентификатор.
        public int AddExternalFile(string outputFileName)
        {
            // No storage is added for external files, so IndexOfStorageID never finds their IDs.
            int id = InpCoreSharedData.Singletone.NCFileCount;
            InpCoreSharedData.Singletone.SetNCFileOutputName(id, outputFileName);
            InpCoreSharedData.Singletone.SetNCFileIsBinary(id, false);
            InpCoreSharedData.Singletone.SetNCFileDescription(id, ""); //Пусто для того чтобы выбиралось описание по умолчанию.
            InpCoreSharedData.Singletone.NCFileCount = id + 1;
            return id;
        }

        //Добавляет новый бинарный файл, для которого не создаётся хранилище.
        //Этот файл будет использован для экспорта данных управляющей
        //программы при экспорте внешних программ. Возвращает его
        //идентификатор.
        public int AddExternalBinaryFile(string outputFileName, string fileDescription)
        {
            int id = InpCoreSharedData.Singletone.NCFileCount;
            InpCoreSharedData.Singletone.SetNCFileOutputName(id, outputFileName);
            InpCoreSharedData.Singletone.SetNCFileIsBinary(id, true);
            InpCoreSharedData.Singletone.SetNCFileDescription(id, fileDescription);
            InpCoreSharedData.Singletone.NCFileCount = id + 1;
            return id;
        }

        //Задаёт имя выходного файла для созданной программы
        public void SetNCFileOutputName(int id, string outputFileName)
        {
            InpCoreSharedData.Singletone.SetNCFileOutputName(id, outputFileName);
        }

        //Устанавливает описание файла
        public void SetNCFileDescription(int id, string fileDescription)
        {
            InpCoreSharedData.Singletone.SetNCFileDescription(id, fileDescription);
        }
    }
}
