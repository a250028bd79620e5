/*
 * Converts between JIS X 0208 byte pairs and Shift_JIS byte pairs by arithmetic, so the JIS X 0208
 * tables can serve Shift_JIS. TPlConvertingCharset calls ConvertFrom after its JIS X 0208 base has
 * encoded a character. It calls ConvertTo on raw bytes before handing them to that base for
 * decoding.
 */
namespace SBChSCJK {
using System;
using SBChSConvBase;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class TPlShiftJISCode : TPlConvertingCharset {


    public TPlShiftJISCode () 
    {
    }
    
    public TPlShiftJISCode ( int Shift ) :
      base(Shift)
    {
    }
    
    public TPlShiftJISCode ( bool NoInit ) :
      base(NoInit)
    {
    }

    /// <summary>
    /// Two 94-cell JIS rows fold into one lead byte, and the row's parity selects the lower or
    /// upper half of the trail range. Example: 48,33 gives I1=15 and I2=94, then I1=7, so C1=136
    /// (0x88) and C2=94+65=159 (0x9F). Lead bytes jump from 159 to 224, and trail bytes skip 127.
    /// </summary>
    protected internal override void ConvertFrom ( ref int C1,  ref int C2) 
      {
    var I1 = C1 - 33;
    var I2 = ((I1 & 1) * 94) + (C2 - 33);
    I1 >>= 1;
    if (I1 < 31)
      {
      C1 = I1 + 129;
      }
    else
      {
      C1 = I1 + 193;
    }

    if (I2 < 63)
      {
      C2 = I2 + 64;
      }
    else
      {
      C2 = I2 + 65;
    }
    }
    

   /// <summary>
   /// Inverse of ConvertFrom. Example: 136,159 gives I1=7 and I2=94, so C1=47. Since I2 is at least
   /// 94, C1 becomes 48, I2 becomes 0 and C2=33, which recovers 48,33.
   /// </summary>
   protected internal override void ConvertTo ( ref int C1,  ref int C2) 
     {
    var I1 = C1;
    var I2 = C2;
    if (I1 < 224)
      {
      I1 -= 129;
      }
    else
      {
      I1 -= 193;
    }

    if (I2 < 128)
      {
      I2 -= 64;
      }
    else
      {
      I2 -= 65;
    }

    C1 = (I1 * 2) + 33;
    if (I2 >= 94)
      {
      C1 += 1;
      I2 -= 94;
    }
    C2 = I2 + 33;
    }
    

   /// <summary>
   /// Shift_JIS codes are looked up through JIS X 0208's tables after this remapping.
   /// </summary>
   protected internal override TPlCharset.MetaClass GetBaseCharsetClass () 
     {
  return csJIS_0208.TPlJIS_0208.MetaClass.Instance;
    }

   public override TPlCharset.MetaClass GetMetaClass  ()  
     {
    return TPlShiftJISCode.MetaClass.instance;
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public new class MetaClass : TPlConvertingCharset.MetaClass {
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
          return typeof(TPlShiftJISCode);
        }
      }

      public override Object @new (bool NoInit) 
       {
      return new TPlShiftJISCode(NoInit);
        }
    


  public override Object @new (int Shift) 
    {
      return new TPlShiftJISCode(Shift);
    }

  public override Object @new () 
    {
      return new TPlShiftJISCode();
    }
}
}
}
