/*
 * Sets process-wide COM security and gives derived classes helpers for native calls and text
 * decoding. Get and GetStrings treat status 0 as success and fall back to a default value or to
 * the strings read so far on any other status or exception, so neither throws to its caller.
 * DecodeTimeSpan reads an ISO 8601 style duration with a small state machine, and DecodeDateTime
 * parses date text; each returns a zero or minimum value for text it rejects. InitializeSecurity
 * shares no state with the other members.
 */
using System; 
using System.Collections.Generic; 
using System.Runtime.InteropServices; 
using System.Security.Permissions; 
using Alvovio.Diag.Framework; 

namespace Alvovio.Diag.Framework.Win 
{ 
  public class SdCom 
  { 
    /// <summary>
    /// Values follow the RPC_C_AUTHN_LEVEL constants that CoInitializeSecurity takes.
    /// </summary>
    private enum ComAuthenticationLevel 
    { 
      Default         = 0, 
      None            = 1, 
      Connect         = 2, 
      Call            = 3, 
      Packet          = 4, 
      PacketIntegrity = 5, 
      PacketPrivacy   = 6 
    } 

    private enum ComImpersonationLevel 
    { 
      Default       = 0, 
      Anonymous     = 1, 
      Identify      = 2, 
      Impersonate   = 3, 
      Delegate      = 4 
    } 
    
    [Flags] 
    private enum ComCapabilities 
    { 
      None            = 0x00, 
      MutualAuth      = 0x01, 
      SecureRefs      = 0x02, 
      AccessControl   = 0x04, 
      AppId           = 0x08, 
      Dynamic         = 0x10, 
      StaticCloaking  = 0x20, 
      DynamicCloaking = 0x40, 
      AnyAuthority    = 0x80, 
      MakeFullsic     = 0x100, 
      RequireFullsic  = 0x200, 
      AutoImpersonate = 0x400, 
      Default         = 0x800, 
      DisableAAA      = 0x1000, 
      Marshal         = 0x2000 
    }; 
    
    [DllImport( "ole32.dll" )] 
    private static extern UInt32 CoInitializeSecurity( IntPtr pSecDesc, 
                                                       Int32 cAuthSvc, 
                                                       IntPtr asAuthSvc, 
                                                       IntPtr pReserved1, 
                                                       ComAuthenticationLevel dwAuthnLevel, 
                                                       ComImpersonationLevel dwImpLevel, 
                                                       IntPtr pAuthList, 
                                                       ComCapabilities dwCapabilities, 
                                                       IntPtr pReserved3 ); 

    /// <summary>
    /// Passing -1 for cAuthSvc and the Default level lets COM choose the authentication services
    /// and level, and Impersonate lets servers act with this process's identity during calls.
    /// </summary>
    public static void InitializeSecurity() 
    { 
      try 
      { 
        // COM accepts this call only once per process and before interfaces are marshalled; the
        // returned HRESULT is discarded and exceptions, such as a missing ole32.dll, are
        // swallowed, so a refused call goes unnoticed.
        CoInitializeSecurity( IntPtr.Zero, 
                              -1, 
                              IntPtr.Zero, 
                              IntPtr.Zero, 
                              ComAuthenticationLevel.Default, 
                              ComImpersonationLevel.Impersonate, 
                              IntPtr.Zero, 
                              ComCapabilities.None, 
                              IntPtr.Zero ); 
      } 
      catch {} 
    }

    protected delegate int GetFn<T>(out T value); 
    protected delegate int GetStringArrayFn(uint count_to_get, out IntPtr array, out uint count); 
    
    /// <summary>
    /// Any status other than 0, or an exception from the call, gives default_value, so a failure
    /// and a real default_value look the same to the caller.
    /// </summary>
    protected static T Get<T>( GetFn<T> function, T default_value ) 
    { 
      try 
      { 
        T value; 
        if (function( out value ) == 0) 
          return value; 
      } 
      catch (Exception) 
      {} 
      return default_value; 
    } 
    
    /// <summary>
    /// Asks for one string per call until the status is non-zero or the count is not 1, copying
    /// each string and freeing both the string and its one-slot array with FreeCoTaskMem; an
    /// exception ends the loop and returns the strings read so far.
    /// </summary>
    [SecurityPermissionAttribute( SecurityAction.Demand, UnmanagedCode = true )] 
    protected static List<string> GetStrings( GetStringArrayFn function ) 
    { 
      List<string> list = new List<string>(); 
      try 
      { 
        IntPtr ptr; 
        uint count; 
        
        while (function( 1, out ptr, out count ) == 0 && count == 1) 
        { 
          IntPtr str = Marshal.ReadIntPtr( ptr ); 
          list.Add( Marshal.PtrToStringUni( str ) ); 
          Marshal.FreeCoTaskMem( str ); 
          Marshal.FreeCoTaskMem( ptr ); 
        } 
      } 
      catch (Exception) 
      {} 
      
      return list; 
    }
    
    /// <summary>
    /// Odd states mean digits are pending and even states mean the last number was consumed; the
    /// date part runs through state 5, T jumps to 6, and the time part runs up to 12. Example:
    /// P1Y2M3DT4H5M6S gives 365 + 60 + 3 = 428 days and 4:05:06.
    /// </summary>
    protected TimeSpan DecodeTimeSpan( string s ) 
    { 
      if (s == null) 
        return TimeSpan.Zero; 
      
      int years = 0, months = 0, days = 0, hours = 0, minutes = 0, seconds = 0; 
      int state = 0; 
      
      if (!s.StartsWith( "P" )) 
        return TimeSpan.Zero; 
      
      int index = 1; 
      int current = 0; 
      
      while (index < s.Length) 
      { 
        switch (s[index]) 
        { 
          // A day count must be followed directly by T, which the extra index++ consumes, so P3D
          // alone gives zero while P3DT gives three days.
          case 'D': // date. 
            if ((state & 1) == 0 || state > 5) 
              return TimeSpan.Zero; 
            index++; 
            if (index == s.Length || s[index] != 'T') 
              return TimeSpan.Zero; 
            days = current; 
            current = 0; 
            state++; 
            break; 
            
          case 'T': // time. 
            if ((state & 1) == 1) // closing numeral is missing 
              return TimeSpan.Zero; 
            if (state > 4) 
              return TimeSpan.Zero; 
            state = 6; 
            break; 
            
          case 'Y': 
            if (state != 1) 
              return TimeSpan.Zero; 
            years = current; 
            current = 0; 
            state++; 
            break; 
            
          // M means months while state is at most 3 and minutes after T; state 5 (digits after Y
          // and M) can only be closed by D.
          case 'M': 
            if ((state & 1) == 0 || state == 5 || state > 9) 
              return TimeSpan.Zero; 
            if (state <= 3) 
              months = current; 
            else 
              minutes = current; 
            current = 0; 
            state++; 
            break; 
            
          case 'H': 
            if (state != 7) 
              return TimeSpan.Zero; 
            hours = current; 
            current = 0; 
            state++; 
            break; 
            
          case 'S': 
            switch (state) 
            { 
              case 7: 
              case 9: 
              case 11: 
                seconds = current; 
                current = 0; 
                state++; 
                break; 
              default: 
                return TimeSpan.Zero; 
            } 
            break; 
            
          default: 
            // Signs, lowercase designators and fractions such as PT1.5S fail here.
            if (s[index] < '0' || s[index] > '9') 
        return TimeSpan.Zero; 
            if (state > 11) 
        return TimeSpan.Zero; 
            current = current * 10 + s[index] - '0'; 
            state |= 1; 
            break; 
        } 
        index++; 
      } 
      
      // Years and months count as 365 and 30 days; digits left at the end without a designator are
      // dropped.
      var result = new TimeSpan (years * 365 + months * 30 + days, 
                                 hours, minutes, seconds); 
      return result; 
    } 
    
    /// <summary>
    /// Parse follows the current culture's formats; null or unparseable text gives
    /// DateTime.MinValue.
    /// </summary>
    protected DateTime DecodeDateTime( string s ) 
    { 
      if (s == null) 
        return DateTime.MinValue; 
      try 
      { 
        return DateTime.Parse( s ); 
      } 
      catch (Exception) 
      { 
        return DateTime.MinValue; 
      } 
    } 
  } 
} 
