/*
 * Exposes an external cycle command. Its mode flags and cycle type come from CLD slots, and its
 * coded parameters are read through the input file's node entity. The command returns itself as
 * the parameter view (Prm) and as the four typed indexers, so every read goes to fCodePrmEntity
 * with fCmd.CLDFile and fCmd.NodeIndex. The index-based methods pass the index straight through.
 * The code-based indexers first turn a parameter code into an index, and when the code is missing
 * they log an error and return a default.
 */
using SyleVia.App;
using SyleVia.SDK;
using STInpCLDataInterface;

namespace SyleVia.App
{
    public class CLDExtCycleCommand : CLDCommand, ICLDExtCycleCommand, ICodeParametersOfCLDCommand,
        ICodeParametersOfCLDCommandFloatIndexer, ICodeParametersOfCLDCommandIntegerIndexer,
        ICodeParametersOfCLDCommandBooleanIndexer, ICodeParametersOfCLDCommandStringIndexer
    {
        /// <summary>
        /// Assigned only when the node entity implements IInpCLDCommandWithCodeParams; every Prm
        /// member reads through it.
        /// </summary>
        IInpCLDCommandWithCodeParams fCodePrmEntity;

        public CLDExtCycleCommand(CLDFile ACLDFile, uint ANodeType, int ANodeIndex) 
            : base(ACLDFile, ANodeType, ANodeIndex)
        {
            if (ACLDFile.InpCLDFile.get_NodeEntity(ANodeIndex) is IInpCLDCommandWithCodeParams codeprmentity)
                fCodePrmEntity = codeprmentity;
        }

        /// <summary>
        /// CLD[1] is 71 for on, 72 for off or 52 for call, so at most one flag is true and any
        /// other code leaves all three false.
        /// </summary>
        public bool IsOn => (int)CLD[1] == 71;
        public bool IsOff => (int)CLD[1] == 72;
        public bool IsCall => (int)CLD[1] == 52;

        public int CycleType => (int)CLD[2];

        public ICodeParametersOfCLDCommand Prm => this;

        /// <summary>
        /// Asked fresh on each access; nothing is cached here.
        /// </summary>
        int ICodeParametersOfCLDCommand.ParamCount
            => fCodePrmEntity.CountOfParams(fCmd.CLDFile, fCmd.NodeIndex);

        CodeParamType ICodeParametersOfCLDCommand.ParamType(int paramIndex)
            => (CodeParamType)fCodePrmEntity.TypeOfParamByIndex(this.fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        /// <summary>
        /// The index goes to the entity unchanged; no range check is made at this level.
        /// </summary>
        int ICodeParametersOfCLDCommand.Code(int paramIndex)
            => fCodePrmEntity.CodeOfParamByIndex(this.fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        int ICodeParametersOfCLDCommand.IndexOfCode(int paramCode)
            => fCodePrmEntity.IndexOfParamByCode(this.fCmd.CLDFile, this.fCmd.NodeIndex, paramCode);

        /// <summary>
        /// Shared by the code-based indexers: the lookup gives a negative index for an unknown
        /// code, which is logged here and reported as false.
        /// </summary>
        bool GetIndexOfCode(int paramCode, out int paramIndex)
        {
            paramIndex = fCodePrmEntity.IndexOfParamByCode(this.fCmd.CLDFile, this.fCmd.NodeIndex, paramCode);
            bool found = paramIndex >= 0;
            if (!found)
                Log.Error($"Parameter with code '{paramCode}' not found.");
            return found;
        }

        /// <summary>
        /// AsInteger, AsFloat, AsBoolean and AsString take a position, not a code; use IndexOfCode
        /// or the typed indexers to look one up by code.
        /// </summary>
        int ICodeParametersOfCLDCommand.AsInteger(int paramIndex)
            => fCodePrmEntity.ParamValueAsInteger(fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        double ICodeParametersOfCLDCommand.AsFloat(int paramIndex)
            => fCodePrmEntity.ParamValueAsDouble(fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        bool ICodeParametersOfCLDCommand.AsBoolean(int paramIndex)
            => fCodePrmEntity.ParamValueAsBoolean(fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        string ICodeParametersOfCLDCommand.AsString(int paramIndex)
            => fCodePrmEntity.ParamValueAsString(fCmd.CLDFile, this.fCmd.NodeIndex, paramIndex);

        ICodeParametersOfCLDCommandFloatIndexer ICodeParametersOfCLDCommand.Flt => this;
        ICodeParametersOfCLDCommandIntegerIndexer ICodeParametersOfCLDCommand.Int => this;
        ICodeParametersOfCLDCommandBooleanIndexer ICodeParametersOfCLDCommand.Bol => this;
        ICodeParametersOfCLDCommandStringIndexer ICodeParametersOfCLDCommand.Str => this;

        /// <summary>
        /// Example: Flt[code] resolves the code to an index and reads a double, but an unknown code
        /// logs an error and returns 0, which looks the same as a stored 0 apart from the log.
        /// </summary>
        double ICodeParametersOfCLDCommandFloatIndexer.this[int paramCode]
        {
            get
            {
                if (GetIndexOfCode(paramCode, out int idx))
                    return fCodePrmEntity.ParamValueAsDouble(this.fCmd.CLDFile, this.fCmd.NodeIndex, idx);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Same lookup as the float indexer; an unknown code gives 0.
        /// </summary>
        int ICodeParametersOfCLDCommandIntegerIndexer.this[int paramCode]
        {
            get
            {
                if (GetIndexOfCode(paramCode, out int idx))
                    return fCodePrmEntity.ParamValueAsInteger(this.fCmd.CLDFile, this.fCmd.NodeIndex, idx);
                else
                    return 0;
            }
        }

        /// <summary>
        /// An unknown code gives false, the same as a stored false.
        /// </summary>
        bool ICodeParametersOfCLDCommandBooleanIndexer.this[int paramCode]
        {
            get
            {
                if (GetIndexOfCode(paramCode, out int idx))
                    return fCodePrmEntity.ParamValueAsBoolean(this.fCmd.CLDFile, this.fCmd.NodeIndex, idx);
                else
                    return false;
            }
        }

        /// <summary>
        /// An unknown code gives an empty string instead of null.
        /// </summary>
        string ICodeParametersOfCLDCommandStringIndexer.this[int paramCode]
        {
            get
            {
                if (GetIndexOfCode(paramCode, out int idx))
                    return fCodePrmEntity.ParamValueAsString(this.fCmd.CLDFile, this.fCmd.NodeIndex, idx);
                else
                    return "";
            }
        }
    }
}
