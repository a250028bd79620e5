/*
 * Wraps a base charset, fBase, and remaps its two-byte codes through ConvertFrom and ConvertTo, so
 * a different byte layout can share the base's tables. On encoding, fBase writes first, then its
 * two bytes are revoked, remapped and written back. On decoding, two raw bytes are read, remapped
 * and pushed back for fBase to decode. This needs fBase to use the same buffer as the wrapper,
 * which SetBuffer keeps in step. Subclasses supply the base class and both conversions.
 */
namespace SBChSConvBase {
using System;
using System.IO;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlConvertingCharset : TPlCharset {


    /// <summary>
    /// Calls the virtual GetBaseCharsetClass, so the subclass override runs before the subclass
    /// constructor body. The NoInit constructor leaves fBase null.
    /// </summary>
    public TPlConvertingCharset () 
    {
    fBase = (TPlCharset)GetBaseCharsetClass().@new();
    }
    
    public TPlConvertingCharset ( int Shift ) :
      base(Shift)
    {
    fBase = (TPlCharset)GetBaseCharsetClass().@new();
    }
    
    public TPlConvertingCharset ( bool NoInit ) :
      base(NoInit)
    {
    }

    public override bool CanConvert (uint Char) 
    {
    return fBase.CanConvert(Char);
    }
    



    /// <summary>
    /// Only two-byte results are remapped; other results pass through untouched. The bytes are
    /// revoked last-first, which is why C2 is taken before C1. A negative remapped value makes the
    /// result -1, and the revoked bytes are not written back.
    /// </summary>
    public override int ConvertFromUCS (uint Char) 
    {
    var Result = fBase.ConvertFromUCS(Char);
    if (Result == 2)
      {
      int C2 = fBuffer.RevokeByte();
      int C1 = fBuffer.RevokeByte();
      ConvertFrom( ref C1, ref C2);
      if ((C1 < 0) || (C2 < 0))
        {
        Result = -1;
        }
      else
        {
        fBuffer.PutByte( (byte)C1);
        fBuffer.PutByte( (byte)C2);
      }
    }

    return Result;
    }
    

    /// <summary>
    /// Needs two bytes. Eos set to true means a byte was obtained.
    /// </summary>
    public override int ConvertToUCS (Stream Stream,  out uint Char) 
    {
    var  self = this;
    var Result = 0;
    Char = 0xFFFD;
    bool Eos = default(bool);
    var C1 = self.Buffer.GetByte(Stream, ref Eos);
    if (Eos)
      {
      var C2 = self.Buffer.GetByte(Stream, ref Eos);
      if (Eos)
        {
        int X1 = C1;
        int X2 = C2;
        ConvertTo( ref X1, ref X2);
        if ((X1 < 0) || (X2 < 0))
          {
          Char = 0xFFFD;
          }
        else
          {
          self.Buffer.ReturnByte( (byte)X2);
          self.Buffer.ReturnByte( (byte)X1);
          Result = fBase.ConvertToUCS(Stream, out Char);
          // When fBase cannot decode the pair, the two remapped bytes are read off again. The
          // original bytes are then pushed back with result 0, which lets TPlMixedCharset retry
          // them with its next sub-charset.
          if (Char == 0xFFFD)
            {
            X1 = self.Buffer.GetByte(Stream, ref Eos);
            X2 = self.Buffer.GetByte(Stream, ref Eos);
          }
        }
      if (Char == 0xFFFD)
        {
        Result = 0;
        self.Buffer.ReturnByte( (byte)C2);
        self.Buffer.ReturnByte( (byte)C1);
      }
    }
    else
      {
      // Only one byte was available, so it is pushed back and the result stays 0 with Char 0xFFFD.
      self.Buffer.ReturnByte();
    }
    }

    return Result;
    }
    

    public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlConvertingCharset.MetaClass.instance;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlCharset.MetaClass {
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
          return typeof(TPlConvertingCharset);
        }
      }

      public override Object @new (bool NoInit) 
       {
      return new TPlConvertingCharset(NoInit);
        }
    


  public override Object @new (int Shift) 
    {
      return new TPlConvertingCharset(Shift);
    }

  public override Object @new () 
    {
      return new TPlConvertingCharset();
    }
}

    /// <summary>
    /// fBase must share this buffer, because encoding revokes fBase's bytes and decoding hands it
    /// pushed-back bytes.
    /// </summary>
    protected internal override void SetBuffer (IPlConvBuffer Value) 
      {
    base.SetBuffer(Value);
    fBase.Buffer = Value;
    }

    /// <summary>
    /// Subclasses override this. A negative C1 or C2 marks a code with no mapping, which makes
    /// ConvertFromUCS return -1.
    /// </summary>
    protected internal virtual void ConvertFrom ( ref int C1,  ref int C2) 
      {
    var  self = this;
     __Global.AbstractError(self.GetType().Name, "ConvertFrom");
    }
    

   /// <summary>
   /// Subclasses override this. A negative output makes ConvertToUCS restore the raw bytes and
   /// report 0xFFFD.
   /// </summary>
   protected internal virtual void ConvertTo ( ref int C1,  ref int C2) 
     {
    var  self = this;
     __Global.AbstractError(self.GetType().Name, "ConvertTo");
    }
    

   protected internal virtual TPlCharset.MetaClass GetBaseCharsetClass () 
     {
    var  self = this;
     __Global.AbstractError(self.GetType().Name, "GetBaseCharsetClass");
    return null;
    }

   protected internal TPlCharset fBase;
}
}
