namespace IxreRia.Actions
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters.Binary;
  using ICSharpCode.SharpZipLib.GZip;
  using Localization;
  using Utilities;

  /// <summary>
  /// List of actions
  /// </summary>
  [Serializable]
  public class ActionList : List<ActionAbstract>
  {
    private const short Header = 31619;

    private int _lastEditorIndex = -1;

    public ActionList()
    {
    }

    public ActionList(ActionList cloneWhat)
      : base(cloneWhat)
    {
      this._lastEditorIndex = cloneWhat._lastEditorIndex;
    }

    public void SetEditorIndex(int index)
    {
      this._lastEditorIndex = index;
    }

    private static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("ActionListMutexLock"));

    /// <summary>
    /// Gets or sets the last editor index.
    ///  0- undefined;
    ///  1-not visible;
    ///  2-program editor;
    ///  3-key sequence editor;
    ///  4-text macro editor
    /// </summary>
    public int LastEditorIndex
    {
      get { return this._lastEditorIndex; }
      set { this._lastEditorIndex = value; }
    }

    /// <summary>
    /// Combines the two action list together.
    /// Normally this would be used to combine the actions in a trigger (press and release) into one list
    /// that could be edited as a sequence.
    /// </summary>
    /// <param name="actionsToEdit">
    /// The actions to edit.
    /// </param>
    /// <param name="actionsToHide">
    /// The actions to hide.
    /// </param>
    /// <returns>
    /// The combined list
    /// </returns>
    public static ActionList Combine(ActionList actionsToEdit, ActionList actionsToHide)
    {
      ActionList combo = new ActionList();
      combo.AddRange(actionsToEdit.Clone());
      combo.AddRange(actionsToHide.Clone());
      return combo;
    }

    public static void Resplit(ActionList actionsToEdit, ActionList actionsToHide, out ActionList actionsPress, out ActionList actionsRelease)
    {
      ActionList combo = Combine(actionsToEdit, actionsToHide);
      ActionList newPress = new ActionList();
      ActionList newRelease = new ActionList();
      bool releaseFound = false;
      bool cannotBeSplit = true;

      foreach (ActionAbstract action in combo)
      {
        if (action is KeyboardAction)
        {
          KeyboardAction ka = action as KeyboardAction;
          if (ka.PressKey)
          {
            if (releaseFound)
            {
              cannotBeSplit = false;
              break;
            }
            else
            {
              newPress.Add(ka);
            }
          }
          else
          {
            releaseFound = true; /* Release found */
            newRelease.Add(ka);
          }
        }
        else if (action is DelayAction)
        {
          if (releaseFound)
          {
            newRelease.Add(action);
          }
          else
          {
            newPress.Add(action);
          }
        }
        else
        {
          newPress.Add(action);
        }
      }

      if (cannotBeSplit == true)
      {
        actionsPress = newPress.Clone();
        actionsRelease = newRelease.Clone();
      }
      else
      {
        actionsPress = actionsToEdit.Clone();
        actionsRelease = actionsToHide.Clone();
      }
    }

    /// <summary>
    /// Converts an action list into a simplified datastring for people to look at more easily
    /// </summary>
    /// <returns>data string</returns>
    public string ToDataString()
    {
      string returnString = string.Empty;
      foreach (ActionAbstract a in this)
      {
        if (a is KeyboardAction)
        {
          returnString = returnString + ((KeyboardAction)a).ToDataString() + "\t";
        }
        else
        {
          returnString = returnString + a.GetType().Name + "\t";
        }
      }

      return returnString;
    }

    /// <summary>
    /// This method checks the logical structure of an Action list
    /// </summary>
    /// <returns>
    /// True of False depending on if the Actionlist generates an error
    /// </returns>
    public bool isActionListStructureValid()
    {
      bool returnValue = false;
      try
      {
        if (this.Count > 0)
        {
          bool isActionListVaild = true;
          foreach (ActionAbstract ac in this)
          {
            if (!ac.IsActionValid())
            {
              isActionListVaild = false;
              break;
            }
          }

          returnValue = isActionListVaild;
        }
      }
      catch (Exception ex)
      {
        LogWriter.LogSystem(ex.ToString());
      }

      return returnValue;
    }

    public bool isActionListLogicValid()
    {
      return true;
    }

    /// <summary>
    /// Adds an action to the action list
    /// </summary>
    /// <param name="actionToAdd">
    /// </param>
    /// <returns>
    /// True or False depending upon success
    /// </returns>
    public bool AddAction(ActionAbstract actionToAdd)
    {
      bool returnValue = false;

      try
      {
        // Test for validity
        if (actionToAdd.IsActionValid())
        {
          ActionList testList = new ActionList();
          testList.AddRange(this);
          testList.Add(actionToAdd);
          // Test for logic validity
          if (testList.isActionListLogicValid())
          {
            // If valid then add action to list
            this.Add(actionToAdd);
            returnValue = true;
          }
        }
      }
      catch (Exception ex)
      {
        LogWriter.LogSystem(ex.ToString());
      }

      return returnValue;
    }

    /// <summary>
    /// Inserts action
    /// </summary>
    /// <param name="actionToInsert">Action to insert</param>
    /// <param name="positionToInsert">Position to insert</param>
    /// <param name="autoAddPair">Auto add pair if inserting key</param>
    public void InsertAction(ActionAbstract actionToInsert, int positionToInsert, bool autoAddPair)
    {
      if (this.Count <= positionToInsert)
      {
        this.Add(actionToInsert);
      }
      else
      {
        this.Insert(positionToInsert, actionToInsert);
      }

      if (actionToInsert.MyType == ActionType.ActionKeyboard)
      {
        if (autoAddPair)
        {
          KeyboardAction ka = actionToInsert as KeyboardAction;
          if (ka.PressKey)
          {
            KeyboardAction kaa = new KeyboardAction(ka.HidPage, ka.HidId, false, ka.GenericName, ka.ExecuteWithNext);
            if (this.Count <= positionToInsert + 1)
            {
              this.Add(kaa);
            }
            else
            {
              this.Insert(positionToInsert + 1, kaa);
            }
          }
          else
          {
            KeyboardAction kaa = new KeyboardAction(ka.HidPage, ka.HidId, true, ka.GenericName, ka.ExecuteWithNext);
            if (this.Count - 1 < positionToInsert)
            {
              this.Insert(this.Count - 1, kaa);
            }
            else
            {
              this.Insert(positionToInsert, kaa);
            }
          }
        }
      }
    }

    /// <summary>
    /// Removes the action at the specified position
    /// </summary>
    /// <param name="positionToRemove"></param>
    /// <returns></returns>
    public bool RemoveAction(int positionToRemove)
    {
      bool returnValue = false;
      if ((this.Count - 1 >= positionToRemove) && (positionToRemove >= 0))
      {
        ActionAbstract aa = this[positionToRemove];
        if (aa.MyType == ActionType.ActionKeyboard)
        {
          KeyboardAction ka = aa as KeyboardAction;
          if (ka.PressKey)
          {
            int keyUpPosition = this.ReleaseKeyPosition(positionToRemove);
            if (keyUpPosition >= 0 && keyUpPosition < this.Count)
            {
              this.RemoveAt(keyUpPosition);
            }

            this.RemoveAt(positionToRemove);
            returnValue = true;
          }
          else
          {
            int keyDownPosition = this.PressKeyPosition(positionToRemove);
            this.RemoveAt(positionToRemove);
            if (keyDownPosition >= 0 && keyDownPosition < this.Count)
            {
              this.RemoveAt(keyDownPosition);
            }

            returnValue = true;
          }
        }
        else
        {
          this.RemoveAt(positionToRemove);
          returnValue = true;
        }
      }

      return returnValue;
    }

    public int ReleaseKeyPosition(int pressKeyPosition)
    {
      int releaseKeyPosition = -1;
      KeyboardAction thisAction = this[pressKeyPosition] as KeyboardAction;
      for (int i = pressKeyPosition + 1; i < this.Count; i++)
      {
        if (this[i] is KeyboardAction)
        {
          KeyboardAction otherAction = this[i] as KeyboardAction;
          if (otherAction.HidId == thisAction.HidId && otherAction.HidPage == thisAction.HidPage)
          {
            if (otherAction.PressKey == false)
            {
              releaseKeyPosition = i;
              break;
            }
          }
        }
      }

      return releaseKeyPosition;
    }

    public int PressKeyPosition(int releaseKeyPosition)
    {
      int pressKeyPosition = -1;
      KeyboardAction thisAction = this[releaseKeyPosition] as KeyboardAction;
      for (int i = releaseKeyPosition - 1; i >= 0; i--)
      {
        if (this[i] is KeyboardAction)
        {
          KeyboardAction otherAction = this[i] as KeyboardAction;
          if (otherAction.HidId == thisAction.HidId && otherAction.HidPage == thisAction.HidPage)
          {
            if (otherAction.PressKey == true)
            {
              pressKeyPosition = i;
              break;
            }
          }
        }
      }

      return pressKeyPosition;
    }

    public int NextReleaseKeyPositionToBegining(int pressKeyPosition)
    {
      int releasePosition = -1;
      if (this[pressKeyPosition].MyType == ActionType.ActionKeyboard)
      {
        KeyboardAction thisAction = this[pressKeyPosition] as KeyboardAction;
        for (int i = pressKeyPosition - 1; i >= 0; i--)
        {
          KeyboardAction otherAction = this[i] as KeyboardAction;
          if (otherAction != null && otherAction.HidId == thisAction.HidId && otherAction.HidPage == thisAction.HidPage)
          {
            if (otherAction.PressKey == false)
            {
              releasePosition = i;
              break;
            }
          }
        }
      }

      return releasePosition;
    }

    public int NextPressKeyPositionToEnd(int releaseKeyPosition)
    {
      int pressPosition = -1;
      if (this[releaseKeyPosition].MyType == ActionType.ActionKeyboard)
      {
        KeyboardAction thisAction = this[releaseKeyPosition] as KeyboardAction;
        for (int i = releaseKeyPosition + 1; i < this.Count; i++)
        {
          KeyboardAction otherAction = this[i] as KeyboardAction;
          if (otherAction != null && otherAction.HidId == thisAction.HidId && otherAction.HidPage == thisAction.HidPage)
          {
            if (otherAction.PressKey == true)
            {
              pressPosition = i;
              break;
            }
          }
        }
      }

      return pressPosition;
    }

    public Point AllowedActionPositions(int actionIndex)
    {
      Point retPoint = new Point(0, this.Count - 1);

      // only do if this is a keyboard action
      if (this[actionIndex].MyType == ActionType.ActionKeyboard)
      {
        KeyboardAction thisAction = this[actionIndex] as KeyboardAction;
        if (thisAction.PressKey)
        {
          int upActionIndex = this.ReleaseKeyPosition(actionIndex);
          retPoint.Y = upActionIndex == -1 ? this.Count - 1 : upActionIndex - 1;
          int nextReleaseKeyToBegining = this.NextReleaseKeyPositionToBegining(actionIndex);
          if (nextReleaseKeyToBegining == -1)
          {
            retPoint.X = 0;
          }
          else
          {
            retPoint.X = nextReleaseKeyToBegining + 1;
          }
        }
        else
        {
          int downActionIndex = this.PressKeyPosition(actionIndex);
          retPoint.X = downActionIndex + 1;
          int nextPressKeyToEnd = this.NextPressKeyPositionToEnd(actionIndex);
          if (nextPressKeyToEnd == -1)
          {
            retPoint.Y = this.Count - 1;
          }
          else
          {
            retPoint.Y = nextPressKeyToEnd - 1;
          }
        }
      }

      return retPoint;
    }

    public bool MoveActionToPosition(int startPosition, int endPosition)
    {
      Point retPoint = this.AllowedActionPositions(startPosition);
      if (endPosition < retPoint.X || endPosition > retPoint.Y)
      {
        return false;
      }

      ActionAbstract aAction = this[startPosition];
      this.RemoveAt(startPosition);

      if (this.Count <= endPosition)
      {
        this.Add(aAction);
      }
      else
      {
        this.Insert(endPosition, aAction);
      }

      return true;
    }

    /// <summary>
    /// Function to clone a macro.
    /// </summary>
    /// <returns>Cloned Macro</returns>
    public ActionList Clone()
    {
      ActionList clonedActionList = null;

      _mutexLock.ExecuteCodeUsingLock(
        () =>
        {
          clonedActionList = new ActionList(this);
        });

      return clonedActionList;
    }

    public static byte[] Serialize(ActionList actions)
    {
      MemoryStream ms = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(ms);

      SerializeBinaryWriterCompact(actions, writer);

      writer.Flush();

      return ms.ToArray();
    }

    public static void SerializeBinaryWriterCompact(ActionList actions, BinaryWriter writer)
    {
      // Write version Header
      writer.Write(Header);

      // Number of items:
      int n = actions.Count;
      writer.Write(n);

      // For each item:
      for (int i = 0; i < n; i++)
      {
        // Get pure actions
        var action = actions[i];

        // Serialize the type
        short type = (short)action.MyType;
        writer.Write(type);

        // Serialize the object
        action.Serialize(writer);
      }
    }

    public static ActionList Deserialize(byte[] bytes)
    {
      if (bytes.Length <= 1)
      {
        // No deserialization data, may also never occur
        return new ActionList();
      }

      MemoryStream ms = new MemoryStream(bytes);

      try
      {
        return ActionList.DeserializeFromCompactStream(ms);
      }
      catch (SerializationException ex)
      {
        LogWriter.LogSystem(ex.ToString());
      }

      ms.Seek(0, SeekOrigin.Begin);
      try
      {
        return ActionList.DeserializeFromStream(ms);
      }
      catch (Exception ex)
      {
        LogWriter.LogSystem(ex.ToString());
      }

      ms.Seek(0, SeekOrigin.Begin);
      using (var gzip = new GZipInputStream(ms))
      {
        try
        {
          return ActionList.DeserializeFromStream(gzip);
        }
        catch (Exception ex)
        {
          LogWriter.LogSystem(ex.ToString());
          return new ActionList();
        }
      }
    }

    private static ActionList DeserializeFromCompactStream(Stream ms)
    {
      BinaryReader reader = new BinaryReader(ms);
      return DeserializeFromCompactBinaryReader(reader);
    }

    public static ActionList DeserializeFromCompactBinaryReader(BinaryReader reader)
    {
      // Check Header:
      short header = reader.ReadInt16();
      if (header != ActionList.Header)
      {
        throw new SerializationException(new LString("{7d9714ae-380c-46b6-9f6b-72c28751d719}", "Invalid header").Translated);
      }

      ActionList actions = new ActionList();
      // Read number of items:
      int n = reader.ReadInt32();

      // For each item:
      for (int i = 0; i < n; i++)
      {
        // Read type
        int typeValue = reader.ReadInt16();
        if (!Enum.IsDefined(typeof(ActionType), typeValue))
        {
          throw new SerializationException(new LString("{1e69b5d1-f98b-4281-9ca3-6d9f939870f3}", "Invalid action header").Translated);
        }

        ActionType actionType = (ActionType)typeValue;

        // Create action
        ActionAbstract action = ActionList.Factory(reader, actionType);
        actions.Add(action);
      }

      return actions;
    }

    private static ActionAbstract Factory(BinaryReader reader, ActionType actionType)
    {
      switch (actionType)
      {
        case ActionType.ActionDelay:
          return new DelayAction(reader);

        case ActionType.ActionExternal:
          return new ExternalAction(reader);

        case ActionType.ActionKeyboard:
          return new KeyboardAction(reader);

        case ActionType.ActionMouseMove:
          return new MouseMoveAction(reader);

        case ActionType.ActionRepeat:
          return new RepeatAction(reader);

        case ActionType.ActionSpecial:
          return new SpecialAction(reader);

        case ActionType.ActionLayerChange:
          return new ActionChangeLayer(reader);

        case ActionType.ActionLed:
          return new SetLedAction(reader);

        case ActionType.ActionClipboard:
          return new ClipboardAction(reader);

        default:
          throw new Exception(new LString("{a3381c50-bfb9-46e2-ab6f-0c8e00a3baa2}", "No constructor for action type").Translated);
      }
    }

    private static ActionList DeserializeFromStream(Stream ms)
    {
      IFormatter formatter = new BinaryFormatter { Binder = new ActionListBinder() };
      return (ActionList)formatter.Deserialize(ms);
    }

    public bool IsEqual(List<ActionAbstract> otherActionList)
    {
      if (otherActionList == null)
      {
        return false;
      }

      if (otherActionList.Count != this.Count)
      {
        return false;
      }

      for (int i = 0; i < this.Count; i++)
      {
        if (this[i].MyType != otherActionList[i].MyType)
        {
          return false;
        }

        if (!this[i].IsEqual(otherActionList[i]))
        {
          return false;
        }
      }

      return true;
    }

    public ActionList DeepClone()
    {
      ActionList cloned = new ActionList();
      foreach (var action in this)
      {
        cloned.Add(action.Clone());
      }

      cloned._lastEditorIndex = this._lastEditorIndex;

      return cloned;
    }

    internal IEnumerable<ActionAbstract> Filter(Type type)
    {
      foreach (ActionAbstract item in this)
      {
        if (item.GetType() == type)
        {
          yield return item;
        }
      }
    }

    internal static bool AreEqual(ActionList list1, ActionList list2)
    {
      return list1.IsEqual(list2);
    }

    /// <summary>
    /// Restricts the legacy binary format to the action types and plain data types.
    /// </summary>
    private sealed class ActionListBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        Type type = Type.GetType(typeName + ", " + assemblyName, false);
        if (!IsAllowed(type))
        {
          throw new SerializationException("Type not allowed: " + typeName);
        }

        return type;
      }

      private static bool IsAllowed(Type type)
      {
        if (type == null)
        {
          return false;
        }

        if (type.IsArray)
        {
          return IsAllowed(type.GetElementType());
        }

        if (type.Assembly == typeof(ActionList).Assembly || type.IsPrimitive || type.IsEnum)
        {
          return true;
        }

        if (type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid))
        {
          return true;
        }

        if (type.Assembly == typeof(Point).Assembly && type.IsValueType)
        {
          return true;
        }

        if (type.IsGenericType && type.Assembly == typeof(List<>).Assembly && type.Namespace == "System.Collections.Generic")
        {
          foreach (Type argument in type.GetGenericArguments())
          {
            if (!IsAllowed(argument))
            {
              return false;
            }
          }

          return true;
        }

        return false;
      }
    }
  }
}
