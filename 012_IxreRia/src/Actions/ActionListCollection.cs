namespace IxreRia.Actions
{
  using System;
  using System.IO;
  using System.Collections.Generic;
  using Localization;
  using ICSharpCode.SharpZipLib.GZip;

  public class ActionListCollection
  {
    private const short Header = 28527;
    private const short HeaderWithEditor = 28528; // with last editor
    private readonly Dictionary<ActionListType, ActionList> _collection;

    public ActionListCollection(ActionList pressOnly)
      : this()
    {
      this._collection.Add(ActionListType.KeyPress, pressOnly);
    }

    public ActionListCollection()
      : this(new Dictionary<ActionListType, ActionList>())
    {
    }

    public enum ActionListType
    {
      KeyPress = 1,
      KeyRelease = 2,
      KeyTrigger = 3,
      press = KeyPress, Press = KeyPress, OnDown = KeyPress, PressList = KeyPress,
      OnUp = KeyRelease, ReleaseList = KeyRelease,
    }

    public enum Editors
    {
      DisableKeyEditor = 1,
      SingleProgramEditor = 2,
      KeySequenceEditor = 3,
      TextMacroEditor = 4,
      disabled = DisableKeyEditor, application = SingleProgramEditor, macro = KeySequenceEditor, text = TextMacroEditor
    }

    private int _lastEditorIndex = -1;

    public ActionListCollection(Dictionary<ActionListType, ActionList> collection)
    {
      this._collection = collection;
    }

    public Dictionary<ActionListType, ActionList> Collection
    {
      get { return this._collection; }
    }

    public ActionList press
    {
      get { return this._collection.ContainsKey(ActionListType.KeyPress) ? this._collection[ActionListType.KeyPress] : null; }
      set
      {
        if (this._collection.ContainsKey(ActionListType.KeyPress))
        {
          this._collection.Remove(ActionListType.KeyPress);
        }

        this._collection[ActionListType.KeyPress] = value;
      }
    }

    public ActionList release
    {
      get
      {
        return this._collection.ContainsKey(ActionListType.KeyRelease) ? this._collection[ActionListType.KeyRelease] : null;
      }

      set
      {
        if (this._collection.ContainsKey(ActionListType.KeyRelease))
        {
          this._collection.Remove(ActionListType.KeyRelease);
        }

        this._collection[ActionListType.KeyRelease] = value;
      }
    }

    public ActionList trigger
    {
      get { return this._collection.ContainsKey(ActionListType.KeyTrigger) ? this._collection[ActionListType.KeyTrigger] : null; }
      set
      {
        if (this._collection.ContainsKey(ActionListType.KeyTrigger))
        {
          this._collection.Remove(ActionListType.KeyTrigger);
        }

        this._collection[ActionListType.KeyTrigger] = value;
      }
    }

    public void SetEditorIndex(int index)
    {
      if (this.press != null)
      {
        this.press.SetEditorIndex(index);
      }

      if (this.release != null)
      {
        this.release.SetEditorIndex(index);
      }

      if (this.trigger != null)
      {
        this.trigger.SetEditorIndex(index);
      }

      this._lastEditorIndex = index;
    }

    public int GetSavedEditorIndex()
    {
      if (press != null)
      {
        return press.LastEditorIndex;
      }

      if (release != null)
      {
        return release.LastEditorIndex;
      }

      if (trigger != null)
      {
        return trigger.LastEditorIndex;
      }

      if (this._lastEditorIndex < 0)
      {
        return 0;
      }

      return this._lastEditorIndex;
    }

    public int GetGuessedEditorIndex()
    {
      var combined = Combine();
      if (combined.Count > 0)
      {
        if (combined.Count == 1)
        {
          if (combined[0] is ExternalAction)
          {
            return (int)Editors.SingleProgramEditor;
          }
          else if (combined[0] is ClipboardAction)
          {
            return (int)Editors.TextMacroEditor;
          }
        }
        
        return (int)Editors.KeySequenceEditor;
      }

      return 0;
    }

    public int GetEditorIndex()
    {
      int editorIndex = GetSavedEditorIndex();
      if(editorIndex > 0)
      {
        return editorIndex;
      }

      return GetGuessedEditorIndex();
    }

    public static bool AreEqual(ActionListCollection one, ActionListCollection two)
    {
      // Fast comparison
      if (one._collection.Count != two.Collection.Count)
      {
        return false;
      }

      foreach (var key in one.Collection.Keys)
      {
        if (!two.Collection.ContainsKey(key))
        {
          return false;
        }

        var actionList = one.Collection[key];
        var otherActionList = two.Collection[key];
        if (!ActionList.AreEqual(actionList, otherActionList))
        {
          return false;
        }
      }

      return true;
    }

    public static ActionListCollection Deserialize(byte[] from)
    {
      MemoryStream ms = new MemoryStream(from);
      BinaryReader reader = new BinaryReader(ms);

      // Check Header:
      var header = reader.ReadInt16();
      var isWithEditorIndex = header == ActionListCollection.HeaderWithEditor;
      if (header != ActionListCollection.Header && header != ActionListCollection.HeaderWithEditor)
      {
        throw new Exception(new LString("{c14fcbee-04fc-4fcc-8d87-0b662ecfaa7b}", "Invalid data").Translated);
      }

      var collection = new Dictionary<ActionListType, ActionList>();
      // Read number of items:
      int n = reader.ReadInt32();

      // For each item:
      for (int i = 0; i < n; i++)
      {
        // Read type
        int typeValue = reader.ReadInt32();
        var actionListType = (ActionListType)typeValue;

        ActionList actionList = ActionList.DeserializeFromCompactBinaryReader(reader);
        collection.Add(actionListType, actionList);
      }

      if (isWithEditorIndex)
      {
        var editorIndex = reader.ReadInt32();
        foreach (var item in collection.Values)
        {
          item.LastEditorIndex = editorIndex;
        }
      }

      return new ActionListCollection(collection);
    }

    public static byte[] Serialize(ActionListCollection from)
    {
      MemoryStream ms = new MemoryStream();
      BinaryWriter writer = new BinaryWriter(ms);

      // Header
      writer.Write(HeaderWithEditor);

      // Number of items
      writer.Write(from._collection.Count);
      int saveEditorIndex = -1;
      foreach (var item in from._collection)
      {
        var actionList = item.Value;
        if (item.Value == null)
        {
          actionList = new ActionList();
        }

        writer.Write((int)item.Key);
        if (actionList.LastEditorIndex > 0)
        {
          saveEditorIndex = actionList.LastEditorIndex;
        }

        ActionList.SerializeBinaryWriterCompact(actionList, writer);
      }

      writer.Write(saveEditorIndex);

      writer.Flush();

      return ms.ToArray();
    }

    public void Add(ActionListType actionListType, ActionList actionList)
    {
      if (actionList == null)
      {
        actionList = new ActionList();
      }

      if (this._collection.ContainsKey(actionListType))
      {
        this._collection.Remove(actionListType);
      }

      this._collection.Add(actionListType, actionList);
    }

    /// <summary>
    /// Iterates over all <see cref="ActionList">ActionLists</see> in this <see cref="ActionListCollection"/>.
    /// </summary>
    public IEnumerable<ActionList> EnumerateAllActionLists()
    {
      return this._collection.Values;
    }

    public ActionListCollection DeepClone()
    {
      Dictionary<ActionListType, ActionList> cloned = new Dictionary<ActionListType, ActionList>();
      foreach (var action in this._collection)
      {
        cloned.Add(action.Key, action.Value == null ? null : action.Value.DeepClone());
      }

      return new ActionListCollection(cloned);
    }

    public bool IsSingleAction()
    {
      if (this._collection.ContainsKey(ActionListType.KeyTrigger))
      {
        return true;
      }

      return false;
    }

    public ActionList Combine()
    {
      if (this.IsSingleAction())
      {
        return this.trigger;
      }
      else
      {
        ActionList returnActionList = new ActionList();
        if (this.press != null)
        {
          returnActionList.AddRange(this.press);
          returnActionList.LastEditorIndex = this.press.LastEditorIndex;
        }

        if (this.release != null)
        {
          returnActionList.AddRange(this.release);
          returnActionList.LastEditorIndex = this.release.LastEditorIndex;
        }

        return returnActionList;
      }
    }

    public static bool CheckAllKeysReleased(ActionList actionsPress, ActionList actionsRelease)
    {
      var presses = new List<KeyValuePair<uint, uint>>();
      CheckAll(presses, actionsPress);
      CheckAll(presses, actionsRelease);

      return presses.Count <= 0;
    }

    private static void CheckAll(List<KeyValuePair<uint, uint>> presses, ActionList actionsPress)
    {
      foreach (var action in actionsPress)
      {
        if (action is KeyboardAction)
        {
          KeyboardAction ka = action as KeyboardAction;
          if (ka.PressKey)
          {
            presses.Add(new KeyValuePair<uint, uint>(ka.HidPage, ka.HidId));
          }
          else
          {
            RemoveAllPresses(presses, ka.HidPage, ka.HidId);
          }
        }
      }
    }

    private static void RemoveAllPresses(List<KeyValuePair<uint, uint>> presses, uint page, uint hid)
    {
      int i = 0;
      while (i < presses.Count)
      {
        var kvp = presses[i];
        if (kvp.Key == page)
        {
          if (presses[i].Value == hid)
          {
            presses.RemoveAt(i);
            continue;
          }
        }

        i++;
      }
    }

    public static ActionListCollection Merge(ActionListCollection collection1, ActionListCollection collection2)
    {
      var returnCollection = new ActionListCollection();
      if (collection1.press == null)
      {
        collection1.press = new ActionList();
      }

      if (collection1.release == null)
      {
        collection1.release = new ActionList();
      }

      if (collection2.press == null)
      {
        collection2.press = new ActionList();
      }

      if (collection2.release == null)
      {
        collection2.release = new ActionList();
      }

      returnCollection.press = ActionList.Combine(collection1.press, collection2.press);
      returnCollection.release = ActionList.Combine(collection2.release, collection1.release);

      return returnCollection;
    }
  }
}
