/*
 * Implements a stateful ISO-2022-style encoding. Sub-charsets are grouped, and FGroups holds the
 * charset currently designated in each group. To encode a character, it writes a designation
 * string when the charset is not designated in its group. Then it writes a shift or single-shift
 * string when that group is not active, and finally the charset's own bytes. Decoding matches
 * designation strings first, then group shift and single-shift strings, and reports each matched
 * sequence with Char 0xFFFF. Any other input is decoded by FNextActive. WriteLineBegin re-derives
 * the designations at each line start, and WriteLineEnd shifts back to group 0.
 */
namespace SBChSCJK {
using System;
using System.IO;
using SBChSConvBase;
using SBUtils;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlCustomISO_2022Charset : TPlMixedCharset {


    /// <summary>
    /// The implicit base constructor has already filled FCharsets and FCount, which InitGroups
    /// reads. With FActive still null, the first ConvertFromUCS searches all sub-charsets.
    /// </summary>
    public TPlCustomISO_2022Charset () 
    {
    var  self = this;
    FGroupsCount = GetGroupsCount();
     self.InitGroups();
    FActiveGroup = 0;
    FActiveIndex = -1;
    }
    
    public TPlCustomISO_2022Charset ( bool NoInit ) :
      base(NoInit)
    {
    }

    public TPlCustomISO_2022Charset ( int Shift ) :
      base(Shift)
    {
    }

    public override int ConvertFromUCS (uint Char) 
    {
    // Works on local copies, so the fields change only where an escape or shift sequence is
    // actually written.
    var ActiveGroup = FActiveGroup;
    var ActiveIndex = FActiveIndex;
    TPlCharset Charset = default(TPlCharset);
    // Keeping the current charset when it can encode the character avoids emitting any escape.
    // Otherwise FCharsets is scanned in index order.
    if (FActive != null ? FActive.CanConvert(Char) : false)
      {
      Charset = FActive;
      // After a single shift FActiveGroup is -1, and the group is found again from the index.
      if (ActiveGroup < 0)
        ActiveGroup = GetCharsetGroup(ActiveIndex);
      }
    else
      {
      ActiveIndex = 0;
      Charset = null;
      while (ActiveIndex < FCount)
      {
      if (FCharsets[ActiveIndex].CanConvert(Char))
        {
        ActiveGroup = GetCharsetGroup(ActiveIndex);
        Charset = FCharsets[ActiveIndex];
        break;
        }
      ActiveIndex += 1;
      }
      }
    int Result = default(int);
    if (Charset != null)
      {
      Result = 0;
      string TempString = default(string);
      // A designation is needed when the group holds a different charset. FActiveGroup becomes the
      // group only if that group has neither a shift nor a single-shift string. Otherwise it
      // becomes -1, which forces the shift step below to run.
      if (!ReferenceEquals(FGroups[ActiveGroup], Charset))
        {
        TempString = GetCharsetDesignationString(ActiveIndex);
        WriteString(SBUtils.__Global.BytesOfString(TempString));
        FActive = Charset;
        if ((GetGroupShiftString(ActiveGroup) == "") && (GetGroupSingleShiftString(ActiveGroup) == ""))
          FActiveGroup = ActiveGroup;
        else
          FActiveGroup = -1;
        FActiveIndex = ActiveIndex;
        FGroups[ActiveGroup] = Charset;
        Result += (TempString != null) ? TempString.Length : 0;
        }
      // If the group has a single-shift string and no locking shift, that string is written for
      // this character only and the state is left unchanged, so the next character needs it again.
      // Otherwise the locking shift is written and the group becomes active.
      if (ActiveGroup != FActiveGroup)
        {
        var GR = GetGroupSingleShiftString(ActiveGroup);
        TempString = GetGroupShiftString(ActiveGroup);
        if ((TempString == "") && (GR != ""))
          {
          WriteString(SBUtils.__Global.BytesOfString(GR));
          Result += (GR != null) ? GR.Length : 0;
          }
        else
          {
          WriteString(SBUtils.__Global.BytesOfString(TempString));
          FActive = Charset;
          FActiveGroup = ActiveGroup;
          FActiveIndex = ActiveIndex;
          FGroups[ActiveGroup] = Charset;
          Result += (TempString != null) ? TempString.Length : 0;
          }
        }
      // The result adds up the lengths of the strings written and the bytes the charset itself
      // produced.
      Result += Charset.ConvertFromUCS(Char);
      }
    else
      {
      Result = -1;
    }

    return Result;
    }
    

    /// <summary>
    /// A positive result with Char 0xFFFF means a control sequence was consumed, not a character.
    /// </summary>
    public override int ConvertToUCS (Stream Stream,  out uint Char) 
    {
    var  self = this;
    var I = 0;
    var Result = 0;
    Char = 0xFFFD;
    string TempString = default(string);
    while (I < FCount)
      {
      TempString = GetCharsetDesignationString(I);
      if (self.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(TempString), 0))
        {
        // A matched designation both records the charset in its group and makes it the active
        // charset at once.
        FGroups[GetCharsetGroup(I)] = FCharsets[I];
        FActive = FCharsets[I];
        FNextActive = FActive;
        Char = 0xFFFF;
        Result = (TempString != null) ? TempString.Length : 0;
        break;
        }
      I += 1;
      }
    // A locking shift changes FActive. A single shift changes only FNextActive, which is set back
    // after one character.
    if (Result == 0)
      {
      I = 0;
      while (I < FGroupsCount)
        {
        TempString = GetGroupShiftString(I);
        if (self.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(TempString), 0))
          {
          Char = 0xFFFF;
          FActive = FGroups[I];
          FNextActive = FActive;
          Result = (TempString != null) ? TempString.Length : 0;
          break;
          }
        TempString = GetGroupSingleShiftString(I);
        if (self.Buffer.CheckString(Stream, SBUtils.__Global.BytesOfString(TempString), 0))
          {
          Char = 0xFFFF;
          FNextActive = FGroups[I];
          Result = (TempString != null) ? TempString.Length : 0;
          break;
          }
        I += 1;
        }
      }
    if (Result == 0)
      {
      // Single-shift state lasts for exactly one decoded character.
      Result = FNextActive.ConvertToUCS(Stream, out Char);
      if (!ReferenceEquals(FNextActive, FActive))
        FNextActive = FActive;
      }
    return Result;
    }
    

    public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlCustomISO_2022Charset.MetaClass.instance;
    }

      /// <summary>
      /// Empty by default. InitGroups treats a charset with no designation string as designated in
      /// its group from the start.
      /// </summary>
      protected internal virtual string GetCharsetDesignationString (int Index) 
        {
     return "";
    }

   /// <summary>
   /// Subclasses must map every charset index to a group index below 16, the size of FGroups.
   /// </summary>
   protected internal virtual int GetCharsetGroup (int Index) 
     {
    var  self = this;
    SBChSConvBase.__Global.AbstractError(self.GetType().Name, "GetCharsetGroup");
    return -1;
    }

   protected internal virtual int GetGroupsCount () 
     {
  return 0;
    }

   protected internal virtual string GetGroupShiftString (int GroupIndex) 
     {
    var  self = this;
    SBChSConvBase.__Global.AbstractError(self.GetType().Name, "GetGroupShiftString");
    return "";
    }

   protected internal virtual string GetGroupSingleShiftString (int GroupIndex) 
     {
  return "";
    }

   /// <summary>
   /// Reading starts with sub-charset 0 active and no pending single shift.
   /// </summary>
   protected internal override void Reset () 
     {
    base.Reset();
    FActive = FCharsets[0];
    FNextActive = FActive;
    }

   /// <summary>
   /// Clears FGroups, then gives each group its lowest-index charset that has no designation
   /// string. Charsets that need a designation stay unreachable until an escape designates them.
   /// </summary>
   protected internal void InitGroups () 
     {
    for (var I = 0; I <= FGroupsCount - 1; I += 1)
      {
      FGroups[I] = null;
      }
    for (var I = 0; I <= FCount - 1; I += 1)
      {
      if ((GetCharsetDesignationString(I) == "") && (FGroups[GetCharsetGroup(I)] == null))
        {
        FGroups[GetCharsetGroup(I)] = FCharsets[I];
        }
      }
    }

   /// <summary>
   /// Designations are re-derived at each line start, so escapes from the previous line do not
   /// carry over.
   /// </summary>
   protected internal override uint WriteLineBegin () 
     {
    var  self = this;
     self.InitGroups();
    return base.WriteLineBegin();
    }
    

   /// <summary>
   /// If any group other than 0 is active, including -1 after a designation in a shifted group,
   /// group 0's shift string is written. FActive is then cleared so the next character triggers a
   /// fresh search.
   /// </summary>
   protected internal override uint WriteLineEnd () 
     {
    if (FActiveGroup != 0)
      {
      var TempString = GetGroupShiftString(0);
      WriteString(SBUtils.__Global.BytesOfString(TempString));
      FActiveGroup = 0;
      FActiveIndex = 0;
      FActive = null;
      }
    return base.WriteLineEnd();
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlMixedCharset.MetaClass {
      protected internal MetaClass () 
       {
  }

        public static MetaClass Instance {
          get {
            return instance;
          }
        }
        
      internal static readonly MetaClass instance = new MetaClass();

      public override Type ActualType  {
        get {
          return typeof(TPlCustomISO_2022Charset);
        }
      }

      public override Object @new (int Shift) 
       {
      return new TPlCustomISO_2022Charset(Shift);
        }
    


  public override Object @new (bool NoInit) 
    {
      return new TPlCustomISO_2022Charset(NoInit);
    }

  public override Object @new () 
    {
      return new TPlCustomISO_2022Charset();
    }
}

/// <summary>
/// Charset used for the current output state, and the locked-in charset when reading.
/// </summary>
protected internal TPlCharset FActive;
    

protected internal int FActiveIndex;
    

/// <summary>
/// -1 means no group is locked in after a designation in a group that needs a shift.
/// </summary>
protected internal int FActiveGroup;
    
 protected internal int FGroupsCount;
    
 /// <summary>
 /// Fixed at 16 entries, so group indexes must stay below 16.
 /// </summary>
 protected internal TPlCharset[] FGroups = new TPlCharset[16];
    
 /// <summary>
 /// Charset that decodes the next character; it differs from FActive only right after a single
 /// shift.
 /// </summary>
 protected internal TPlCharset FNextActive;
}
}
