using System;

namespace SyleVia.SDK
{

  /// <summary>
  /// Base class for post-processors. Handlers are empty and are overridden for each command.
  /// Members that use the translator need SetCLDTranslator called first.
  /// </summary>
  public class TPostprocessor : INCFileOwner
  {
    private ICLDTranslator fCLDTranslator;

    public TPostprocessor()
    {
      IsBreakedTranslation = false;
      Settings = new PostprocessorSettings();
    }

    public void FilterString( ref string s, TNCFile ncFile, INCLabel label )
    {
      OnFilterString( ref s, ncFile, label );
    }

    public bool IsBreakedTranslation { get; private set; }

    /// <summary>
    /// Only sets a flag; the code driving translation is expected to check IsBreakedTranslation.
    /// </summary>
    public void BreakTranslation()
    {
      IsBreakedTranslation = true;
    }

    public void SetCLDTranslator( ICLDTranslator cldTranslator )
    {
      fCLDTranslator = cldTranslator;
    }

    public string Transliterate( string source )
    {
      return Transliterator.Convert( source );
    }

    public string Transliterate( string source, TransliterationTable table )
    {
      return Transliterator.Convert( source, table );
    }

    /// <summary>
    /// Forwards to the translator and throws NullReferenceException before SetCLDTranslator is
    /// called. The same applies to Cross, NextToolNum, ToolChange and the current-object
    /// properties.
    /// </summary>
    public int FlagIn()
    {
      return fCLDTranslator.FlagIn();
    }

    public int Cross()
    {
      return fCLDTranslator.Cross();
    }

    /// <summary>
    /// Same as NextToolNum(false).
    /// </summary>
    public int NextToolNum()
    {
      return fCLDTranslator.NextToolNum( false );
    }

    public int NextToolNum( bool getFirstToolAtFinish )
    {
      return fCLDTranslator.NextToolNum( getFirstToolAtFinish );
    }

    public int ToolChange()
    {
      return fCLDTranslator.ToolChange();
    }

    #region Properties

    public ICLDTranslator CLDTranslator
    {
      get
      {
        return fCLDTranslator;
      }
    }

    public ICLDProject CLDProject
    {
      get
      {
        return fCLDTranslator.CurrentProject;
      }
    }

    public ICLDTechOperation CurrentOperation
    {
      get
      {
        return fCLDTranslator.CurrentOperation;
      }
    }

    public ICLDFile CurrentFile
    {
      get
      {
        return fCLDTranslator.CurrentFile;
      }
    }

    public ICLDCommand CurrentCmd
    {
      get
      {
        return fCLDTranslator.CurrentCmd;
      }
    }

    public ICLDSubList CLDSub
    {
      get { return fCLDTranslator.CurrentProject.CLDSub; }
    }

    /// <summary>
    /// Работа с кадрами УЧПУ
    /// </summary>
    public TNCFilesManager NCFiles
    {
      get
      {
        // Returns the process-wide instance, so every post-processor shares one set of NC files.
        return TNCFilesManager.Singletone;
      }
    }

    public PostprocessorSettings Settings;

    #endregion


    public virtual void StopOnCLData()
    {
    }


    /// <summary>
    /// The string is passed by ref, so an override can rewrite or replace an output line before it
    /// is written.
    /// </summary>
    public virtual void OnFilterString( ref string s, TNCFile ncFile, INCLabel label )
    {
    }



    #region Особые события
    public virtual void OnException( Exception e )
    {
    }
    #endregion

    #region События из константного перечня
    public virtual void OnStartProject( ICLDProject prj )
    {
    }

    public virtual void OnFinishProject( ICLDProject prj )
    {
    }

    /// <summary>
    /// Called after whole project is processed.
    /// </summary>
    /// <param name="ncFiles">The nc files.</param>
    public virtual void OnFinalizeNCFiles( TNCFilesManager ncFiles )
    {
    }

    public virtual void OnStartTechOperation( ICLDTechOperation op , ICLDPPFunCommand cmd , CLDArray cld )
    {
    }

    public virtual void OnFinishTechOperation( ICLDTechOperation op, ICLDPPFunCommand cmd , CLDArray cld )
    {
    }

    public virtual void OnStartNCSub( ICLDSub cldSub, ICLDPPFunCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnFinishNCSub( ICLDSub cldSub, ICLDPPFunCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnCallNCSub( ICLDSub cldSub, ICLDPPFunCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnBeforeCommandHandle( ICLDCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnAfterCommandHandle( ICLDCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnBeforeMovement( ICLDMotionCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnAfterMovement( ICLDMotionCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDMoveVelocityCommand command. #This command can be used for linear axes control (without interpolation) such as movement at G1, G2, G3.
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnMoveVelocity( ICLDMoveVelocityCommand cmd, CLDArray cld )
    {

    }

    public virtual void OnLengthCompensation( ICLDCutComCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnRadiusCompensation( ICLDCutComCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnInterpPolar( ICLDInterpolationCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnInterpCylindrical( ICLDInterpolationCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnInterp5x( ICLDInterpolationCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnWorkpieceCS( ICLDOriginCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnLocalCS( ICLDOriginCommand cmd, CLDArray cld )
    {
    }

    #region Единый цикл
    /// <summary>
    /// Generated at each frame of ICLDExtTurnCycle command. Use cmd.Turn, cmd.Geometry, cmd.Material, cmd.Tex, cmd.Machining, cmd.Remachining and othe parameters from From, Geneal, To pages of command.
    /// </summary>
    /// <param name="cmd">The command.</param>
    /// <param name="cld">CLDArray instance with technology data of operation.</param>
    public virtual void OnTurnExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnHoleExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnProbeExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnWeldingExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDExtPickAndPlaceCycle command. #This function can be used for parsing ExtPickAndPlace cycle clmd.CLCode = 5. #Technology engineer can program frames for pick action\'s part in ae raph form and rs-274 (based on apt).
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnPickAndPlaceExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }
    #endregion

    /// <summary>
    /// translator of ICLDAxesBrakeCommand command. 
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnAxesBrake( ICLDAxesBrakeCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnCircle( ICLDCircleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnClamp( ICLDClampCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnComment( ICLDCommentCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnCoolant( ICLDCoolantCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnCutCom( ICLDCutComCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnCycle( ICLDCycleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnDelay( ICLDDelayCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnEDMMove( ICLDEDMMoveCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnEffector( ICLDEffectorCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnExtCycle( ICLDExtCycleCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnFeedrate( ICLDFeedrateCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnFini( ICLDFiniCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnFrom( ICLDFromCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnGoHome( ICLDGoHomeCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnGoto( ICLDGotoCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnInsert( ICLDInsertCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnInterpolation( ICLDInterpolationCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnLoadTool( ICLDLoadToolCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnMultiArc( ICLDMultiArcCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDMultiGotoCommand command. #This function can be used for parsing MULTIGOTO command data - optimized output of multiple nc-points.
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnMultiGoto( ICLDMultiGotoCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnOpStop( ICLDOpStopCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnOrigin( ICLDOriginCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPPFun( ICLDPPFunCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPrint( ICLDPrintCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPartNo( ICLDPartNoCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPhysicGoto( ICLDPhysicGotoCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPlane( ICLDPlaneCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnPower( ICLDPowerCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// Generated at each ICLDRapidCommand command. Use cmd.MoveType for number of rapid axes. Use for correcting precise (Machining and Movement pages) of command or overriding NC-frames by user functions. 
    /// </summary>
    /// <param name="cmd">The command.</param>
    /// <param name="cld">CLDArray instance with technology data of operation.</param>
    public virtual void OnRapid( ICLDRapidCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnSelWorkpiece( ICLDSelWorkpieceCommand cmd, CLDArray cld )
    {
    }
    /// <summary>
    /// translator of ICLDSinglePassThreadCommand command. #This command uses for parsing frame compatible with RS-274 thread turn given in apt-document.
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnSinglePassThread( ICLDSinglePassThreadCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnSpindle( ICLDSpindleCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDStopCommand command. #This function can be used for parsing command stopping technological program execution. 
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnStop( ICLDStopCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDStructureCommand command. #MACRO (DO), GOTO (GOTO/LABEL).#IF/THEN/ELSE (IF/THENGO, IF/THEN GOTO).
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnStructure( ICLDStructureCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDTLContactCommand command. 
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnTLContact( ICLDTLContactCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnTakeover( ICLDTakeoverCommand cmd, CLDArray cld )
    {
    }

    public virtual void OnSyncWait( ICLDSyncWaitCommand cmd, CLDArray cld )
    {
    }

    /// <summary>
    /// translator of ICLDSyncAxesCommand command. #Сommand of synchronization of rotation axes at the set contour speed.
    /// </summary>
    /// <param name="cmd">translating command.</param>
    /// <param name="cld">CLData array.</param>
    public virtual void OnSyncAxes( ICLDSyncAxesCommand cmd, CLDArray cld )
    {
    }
    #endregion
  }
}
