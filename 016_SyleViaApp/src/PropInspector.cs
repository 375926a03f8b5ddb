/*
 * Links the native property inspector to managed code and builds the property tree it shows.
 * InpCoreUIApplication attaches to the native application object on first use and starts it when
 * an input box is created or an inspector is shown. Dispose terminates and releases it. InputBox
 * collects typed properties, each with a setter callback, under a root group. It then either
 * passes the tree to the inspector or, when reverse interpretation and
 * DoNotShowInNonUserStartupMode are both set, walks the tree and calls every setter with its
 * current value without showing a window.
 */
using System;
using System.Runtime.InteropServices;
using SyleVia.SDK;
using STCustomPropTypes;

namespace SyleVia.App;

internal class InpCoreUIApplication : IDisposable {
  /// <summary>
  /// Runtime-callable wrapper over the native object; null means not attached.
  /// </summary>
  private STInpCoreUI.IST_InpCoreUIApplication App;
  private bool IsRunning = false;

  /// <summary>
  /// Closes a running application before detaching, so the native object is terminated before it is
  /// released.
  /// </summary>
  public void Dispose() {
    if (IsRunning)
      Close();
    Detach();
  }

  private bool Attached {
    get { return App != null; }
  }

  /// <summary>
  /// On Windows 10 or later the process is switched to per-monitor DPI awareness before the native
  /// application is created. The returned IUnknown pointer is wrapped as the typed interface; a
  /// call made while already attached keeps the existing wrapper.
  /// </summary>
  public bool Attach() {
    if (App == null) {
      if (Environment.OSVersion.Version.Major >= 10) {
        InpCoreUI.SetProcessDpiAwarenessContext(InpCoreUI.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
      }
      nint lpUnk = InpCoreUI.InitInpCoreUIApplication();
      App = (STInpCoreUI.IST_InpCoreUIApplication)Marshal.GetTypedObjectForIUnknown(lpUnk, typeof(STInpCoreUI.IST_InpCoreUIApplication));
    } 
    return (App != null);
  }

  /// <summary>
  /// The pointer is taken from the wrapper before the field is cleared, then passed to the native
  /// finalizer, so Attached reads false before the native object is released.
  /// </summary>
  public void Detach() {
    if (App != null) {
      nint lpUnk = Marshal.GetIUnknownForObject(App);
      App = null;
      InpCoreUI.FinalizeInpCoreUIApplication(lpUnk);
    }
  }

  /// <summary>
  /// Attaches on demand and sets IsRunning before App.Run, so any later call returns at the first
  /// check.
  /// </summary>
  private void Run() {
    if (IsRunning) return;
    if (!Attached && !Attach()) return;
    IsRunning = true;
    App.Run();
  }

  public void Close() {
    if (!IsRunning) return;
    Terminate();
  }

  private void Terminate() {
    IsRunning = false;
    App.Terminate();
  }

  /// <summary>
  /// Starts the application before the box is filled, so Show later needs no start; the box keeps
  /// this object to reach ShowPropInspector.
  /// </summary>
  public IInputBox CreateInputBox() {
    if (!IsRunning) Run();
    return new InputBox(this);
  }
  
  public void ShowPropInspector(string WinCaption, STCustomPropTypes.IST_CustomPropIterator PropIterator) {
    if (!IsRunning) Run();
    App.ShowPropInspector(WinCaption, PropIterator);
  }
}

/// <summary>
/// Add calls put properties into the group opened by StartGroup, or into the root when none is
/// open. StartGroup always adds to the root, so groups made by it do not nest.
/// </summary>
internal class InputBox : IInputBox {
  private InpCoreUIApplication fUIApp;
  private STCustomProp fRoot;
  private STCustomProp fCurGroup;

  public string WindowCaption { get; set; }
  public bool DoNotShowInNonUserStartupMode { get; set; }

  public InputBox(InpCoreUIApplication uiApp) {
    fUIApp = uiApp;
    fRoot = new STCustomProp();
    fRoot.Caption = "Root";
    fRoot.PropType = TCustomPropType.cptGroup;
    fCurGroup = fRoot;
    WindowCaption = "Input data";
    // Defaults from the global startup setting; clearing it makes Show open the window even in
    // reverse interpretation mode.
    DoNotShowInNonUserStartupMode = CommonFuncs.DoNotShowWindowsInNonUserStartupMode;
  }

  /// <summary>
  /// Visits the iterator's current node, then its subtree depth-first. For a typed node it passes
  /// the stored Value to its ValueSetter, as if the user had accepted the default. Group nodes
  /// match no case and only lead into their children. A node whose runtime class fails the type
  /// test for its PropType is skipped.
  /// </summary>
  private void EmulateShow(STCustomPropTypes.IST_CustomPropIterator it) {
    STCustomPropTypes.IST_CustomProp? c = it.CurProp;
    if (c != null) {
      switch (c.PropType) {
        case STCustomPropTypes.TCustomPropType.cptBool:
          if (c is STBooleanCustomProp cp1) 
            cp1.ValueSetter(cp1.Value);
          break;
        case STCustomPropTypes.TCustomPropType.cptInteger:
          if (c is STIntegerCustomProp cp2) 
            cp2.ValueSetter(cp2.Value);
          break;
        case STCustomPropTypes.TCustomPropType.cptDouble:
          if (c is STDoubleCustomProp cp3) 
            cp3.ValueSetter(cp3.Value);
          break;
        case STCustomPropTypes.TCustomPropType.cptString:
          if (c is STStringCustomProp cp4) 
            cp4.ValueSetter(cp4.Value);
          break;
        // Option lists are generic, so each element type that the Add methods create is tried in
        // turn.
        case STCustomPropTypes.TCustomPropType.cptOption:
          if (c is STEnumCustomProp<bool> p1) 
            p1.ValueSetter(p1.Value);
          else if (c is STEnumCustomProp<int> p2) 
            p2.ValueSetter(p2.Value);
          else if (c is STEnumCustomProp<double> p3) 
            p3.ValueSetter(p3.Value);
          else if (c is STEnumCustomProp<string> p4) 
            p4.ValueSetter(p4.Value);
          break;
      }
    }
    // MoveToParent returns the iterator to this node after its children, so the caller's
    // MoveToSibling continues at this level instead of the child level.
    if (it.MoveToChild()) {
      do {
        EmulateShow(it);
      } while (it.MoveToSibling());
      it.MoveToParent();
    }
  }

  /// <summary>
  /// When both flags are true, no window opens and each setter receives the value its property was
  /// added with.
  /// </summary>
  public void Show() {
    STCustomPropIterator it = new STCustomPropIterator(fRoot);
    if (CommonFuncs.IsReverseInterpretation && DoNotShowInNonUserStartupMode) {
      EmulateShow(it);
    } else {
      fUIApp.ShowPropInspector(WindowCaption, it);

    }
  }

  /// <summary>
  /// The new group receives later Add calls until CloseGroup or another StartGroup, and it is
  /// returned as a property.
  /// </summary>
  public IInputBoxProperty StartGroup(string caption) {
    STCustomProp grProp = new STCustomProp();
    grProp.PropType = STCustomPropTypes.TCustomPropType.cptGroup;
    grProp.Caption = caption;
    fRoot.AddChild(grProp);
    fCurGroup = grProp;
    return grProp;
  }

  public void CloseGroup() {
    fCurGroup = fRoot;
  }

  public IInputBoxProperty AddStringProp(string caption, string value, InputBoxValueSetter<string> valueSetter) {
    STStringCustomProp p = new STStringCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptString;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Each possible value is used as both the item caption and the item value; Value is set after
  /// the items are added.
  /// </summary>
  public IInputBoxProperty AddStringProp(string caption, string value, InputBoxValueSetter<string> valueSetter, params string[] possibleValues) {
    STEnumCustomProp<string> p = new STEnumCustomProp<string>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    foreach (string pv in possibleValues) 
      p.AddItem(pv, pv);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// The callback fills the option list itself before the initial Value is set.
  /// </summary>
  public IInputBoxProperty AddStringProp(string caption, string value, InputBoxValueSetter<string> valueSetter, InputBoxEnumValuesFormer<string> enumValuesFormer) {
    STEnumCustomProp<string> p = new STEnumCustomProp<string>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    enumValuesFormer(p);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Builds a two-part property. An inner plain string property is handed to the
  /// STEditableEnumCustomProp constructor, and its setter forwards each edited value to the outer
  /// option property. editableProp is declared as null first so the lambda can capture it; the
  /// closure reads the variable when it runs, and by then the variable holds the built object. The
  /// caller's valueSetter goes only on the outer property.
  /// </summary>
  public IInputBoxProperty AddStringEditableProp(string caption, string value, InputBoxValueSetter<string> valueSetter, params string[] possibleValues) {
    STEditableEnumCustomProp<string>? editableProp = null;
    STStringCustomProp valueSelectorProp = new STStringCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptString;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (string newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<string>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    foreach (string pv in possibleValues) 
      editableProp.AddItem(pv, pv);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  /// <summary>
  /// Same two-part build as the params overload, with the callback filling the list.
  /// </summary>
  public IInputBoxProperty AddStringEditableProp(string caption, string value, InputBoxValueSetter<string> valueSetter, InputBoxEnumValuesFormer<string> enumValuesFormer) {
    STEditableEnumCustomProp<string>? editableProp = null;
    STStringCustomProp valueSelectorProp = new STStringCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptString;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (string newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<string>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    enumValuesFormer(editableProp);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  public IInputBoxProperty AddDoubleProp(string caption, double value, InputBoxValueSetter<double> valueSetter) {
    STDoubleCustomProp p = new STDoubleCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptDouble;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Captions come from double.ToString, which follows the current culture, so 0.5 shows as "0,5"
  /// under a comma-decimal culture.
  /// </summary>
  public IInputBoxProperty AddDoubleProp(string caption, double value, InputBoxValueSetter<double> valueSetter, params double[] possibleValues) {
    STEnumCustomProp<double> p = new STEnumCustomProp<double>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    foreach (double pv in possibleValues) 
      p.AddItem(pv.ToString(), pv);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  public IInputBoxProperty AddDoubleProp(string caption, double value, InputBoxValueSetter<double> valueSetter, InputBoxEnumValuesFormer<double> enumValuesFormer) {
    STEnumCustomProp<double> p = new STEnumCustomProp<double>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    enumValuesFormer(p);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Same inner/outer pairing as AddStringEditableProp, with a double editor as the inner property.
  /// </summary>
  public IInputBoxProperty AddDoubleEditableProp(string caption, double value, InputBoxValueSetter<double> valueSetter, params double[] possibleValues) {
    STEditableEnumCustomProp<double>? editableProp = null;
    STDoubleCustomProp valueSelectorProp = new STDoubleCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptDouble;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (double newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<double>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    foreach (double pv in possibleValues) 
      editableProp.AddItem(pv.ToString(), pv);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  public IInputBoxProperty AddDoubleEditableProp(string caption, double value, InputBoxValueSetter<double> valueSetter, InputBoxEnumValuesFormer<double> enumValuesFormer) {
    STEditableEnumCustomProp<double>? editableProp = null;
    STDoubleCustomProp valueSelectorProp = new STDoubleCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptDouble;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (double newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<double>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    enumValuesFormer(editableProp);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  public IInputBoxProperty AddIntegerProp(string caption, int value, InputBoxValueSetter<int> valueSetter) {
    STIntegerCustomProp p = new STIntegerCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptInteger;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Captions come from int.ToString, so 10 is listed as "10".
  /// </summary>
  public IInputBoxProperty AddIntegerProp(string caption, int value, InputBoxValueSetter<int> valueSetter, params int[] possibleValues) {
    STEnumCustomProp<int> p = new STEnumCustomProp<int>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    foreach (int pv in possibleValues) 
      p.AddItem(pv.ToString(), pv);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  public IInputBoxProperty AddIntegerProp(string caption, int value, InputBoxValueSetter<int> valueSetter, InputBoxEnumValuesFormer<int> enumValuesFormer) {
    STEnumCustomProp<int> p = new STEnumCustomProp<int>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    enumValuesFormer(p);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// The inner integer editor forwards edits to the outer option property, as in
  /// AddStringEditableProp.
  /// </summary>
  public IInputBoxProperty AddIntegerEditableProp(string caption, int value, InputBoxValueSetter<int> valueSetter, params int[] possibleValues) {
    STEditableEnumCustomProp<int>? editableProp = null;
    STIntegerCustomProp valueSelectorProp = new STIntegerCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptInteger;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (int newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<int>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    foreach (int pv in possibleValues) 
      editableProp.AddItem(pv.ToString(), pv);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  public IInputBoxProperty AddIntegerEditableProp(string caption, int value, InputBoxValueSetter<int> valueSetter, InputBoxEnumValuesFormer<int> enumValuesFormer) {
    STEditableEnumCustomProp<int>? editableProp = null;
    STIntegerCustomProp valueSelectorProp = new STIntegerCustomProp();
    valueSelectorProp.PropType = STCustomPropTypes.TCustomPropType.cptInteger;
    valueSelectorProp.Value = value;
    valueSelectorProp.ValueSetter = (int newValue) => editableProp!.Value = newValue;
    editableProp = new STEditableEnumCustomProp<int>(valueSelectorProp);
    editableProp.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    editableProp.Caption = caption;
    enumValuesFormer(editableProp);
    editableProp.Value = value;
    editableProp.ValueSetter = valueSetter;
    fCurGroup.AddChild(editableProp);
    return editableProp;
  }

  public IInputBoxProperty AddBooleanProp(string caption, bool value, InputBoxValueSetter<bool> valueSetter) {
    STBooleanCustomProp p = new STBooleanCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptBool;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Only the first two possible values become items. Passing true, false, true adds two, one value
  /// adds one, and no values leave the list empty.
  /// </summary>
  public IInputBoxProperty AddBooleanProp(string caption, bool value, InputBoxValueSetter<bool> valueSetter, params bool[] possibleValues) {
    STEnumCustomProp<bool> p = new STEnumCustomProp<bool>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    int lim = 2;
    if (possibleValues.Length < 2)
      lim = possibleValues.Length;
    for (int i = 0; i < lim; i++) 
      p.AddItem(possibleValues[i].ToString(), possibleValues[i]);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  public IInputBoxProperty AddBooleanProp(string caption, bool value, InputBoxValueSetter<bool> valueSetter, InputBoxEnumValuesFormer<bool> enumValuesFormer) {
    STEnumCustomProp<bool> p = new STEnumCustomProp<bool>();
    p.PropType = STCustomPropTypes.TCustomPropType.cptOption;
    p.Caption = caption;
    enumValuesFormer(p);
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// PropType is cptString but the object is an STFileNameCustomProp; EmulateShow calls its setter
  /// only if it also passes the STStringCustomProp test.
  /// </summary>
  public IInputBoxProperty AddFilePathProp(string caption, string value, InputBoxValueSetter<string> valueSetter) {
    STFileNameCustomProp p = new STFileNameCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptString;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// filesFilter is stored on the property as given; nothing here checks its format.
  /// </summary>
  public IInputBoxProperty AddFilePathProp(string caption, string value, InputBoxValueSetter<string> valueSetter, string filesFilter) {
    STFileNameCustomProp p = new STFileNameCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptString;
    p.Caption = caption;
    p.FilesFilter = filesFilter;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }

  /// <summary>
  /// Like the file path property, it is marked cptString but built as STFolderNameCustomProp.
  /// </summary>
  public IInputBoxProperty AddFolderPathProp(string caption, string value, InputBoxValueSetter<string> valueSetter) {
    STFolderNameCustomProp p = new STFolderNameCustomProp();
    p.PropType = STCustomPropTypes.TCustomPropType.cptString;
    p.Caption = caption;
    p.Value = value;
    p.ValueSetter = valueSetter;
    fCurGroup.AddChild(p);
    return p;
  }
}
