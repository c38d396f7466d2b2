/*
 * Supplies the fixed strings used across the CGI host, such as environment variable names, header
 * texts and error wrappers, from a single byte array. The static constructor allocates the cache
 * and unmasks the array once, before any accessor can run. Each accessor names its cache slot, a
 * byte offset and a byte count. Its first call decodes that UTF-8 range and stores the result, and
 * later calls return the stored string.
 */
namespace Texts{
internal class StringTable{
/// <summary>
/// Holds the unmasked bytes. Each string has its own range, and the ranges follow one another
/// without gaps: slot 0 covers bytes 0 to 11, slot 1 starts at 12 and slot 2 starts at 26.
/// </summary>
internal static byte[] EncodedData;
/// <summary>
/// A null entry means the slot has not been decoded yet. Because the accessors use ??, a slot is
/// decoded only while its entry is null.
/// </summary>
internal static string[] DecodedCache;
/// <summary>
/// Offset and count are byte positions, not character positions, so a multi-byte character must lie
/// wholly inside one range. The decoded string is cached before it is returned.
/// </summary>
static string Decode(int index,int offset,int count){string s=System.Text.Encoding.UTF8.GetString(EncodedData,offset,count);DecodedCache[index]=s;return s;}
/// <summary>
/// Each accessor's slot, offset and count must agree with the byte array. Changing the length of
/// one string moves the offsets of every string after it.
/// </summary>
public static string SessionFileName(){return DecodedCache[0]??Decode(0,0,12);}
public static string ContentLengthVariable(){return DecodedCache[1]??Decode(1,12,14);}
public static string ErrorPrefix(){return DecodedCache[2]??Decode(2,26,107);}
public static string Indent(){return DecodedCache[3]??Decode(3,133,4);}
public static string SaveErrorPrefix(){return DecodedCache[4]??Decode(4,137,51);}
public static string LoadErrorPrefix(){return DecodedCache[5]??Decode(5,188,51);}
public static string DefaultContentType(){return DecodedCache[6]??Decode(6,239,9);}
public static string ErrorTitle(){return DecodedCache[7]??Decode(7,248,9);}
public static string QueryStringVariable(){return DecodedCache[8]??Decode(8,257,12);}
public static string ReferrerVariable(){return DecodedCache[9]??Decode(9,269,12);}
public static string UserAgentVariable(){return DecodedCache[10]??Decode(10,281,15);}
public static string RemoteAddrVariable(){return DecodedCache[11]??Decode(11,296,11);}
public static string HostNameVariable(){return DecodedCache[12]??Decode(12,307,11);}
public static string RequestAddressVariable(){return DecodedCache[13]??Decode(13,318,11);}
public static string MethodVariable(){return DecodedCache[14]??Decode(14,329,14);}
public static string CookieVariable(){return DecodedCache[15]??Decode(15,343,11);}
public static string CookieSeparator(){return DecodedCache[16]??Decode(16,354,2);}
public static string RedirectHeader(){return DecodedCache[17]??Decode(17,356,10);}
public static string HeaderEnd(){return DecodedCache[18]??Decode(18,366,2);}
public static string ContentLengthHeader(){return DecodedCache[19]??Decode(19,368,14);}
public static string ErrorHtmlPrefix(){return DecodedCache[20]??Decode(20,382,28);}
public static string ErrorHtmlSuffix(){return DecodedCache[21]??Decode(21,410,4);}
public static string LineBreak(){return DecodedCache[22]??Decode(22,414,1);}
public static string LineBreakTag(){return DecodedCache[23]??Decode(23,415,5);}
public static string HeaderSeparator(){return DecodedCache[24]??Decode(24,420,2);}
public static string SetCookieHeader(){return DecodedCache[25]??Decode(25,422,12);}
public static string ContentTypeHeader(){return DecodedCache[26]??Decode(26,434,14);}
public static string RequestVariable(){return DecodedCache[27]??Decode(27,448,6);}
public static string ResponseVariable(){return DecodedCache[28]??Decode(28,454,6);}
public static string HeaderVariablePrefix(){return DecodedCache[29]??Decode(29,460,5);}
static StringTable(){
// The size 30 must equal the number of accessors, indices 0 to 29.
DecodedCache=new string[30];
byte[] c={217,206,219,218,199,192,194,222,140,199,193,213,229,232,234,241,255,245,236,230,242,250,242,250,230,251,83,50,33,84,55,24,105,9,56,106,13,38,111,14,34,96,2,19,99,41,27,109,59,23,124,33,51,124,29,54,113,17,56,114,21,62,119,22,86,8,105,101,9,118,86,10,118,124,3,96,113,4,101,91,25,122,111,26,127,96,31,125,112,249,20,73,123,18,113,66,47,91,64,42,79,97,41,66,109,43,67,124,32,71,99,38,91,87,59,88,92,60,94,87,49,82,110,50,87,78,55,85,168,23,74,91,16,19,78,95,28,192,162,154,197,164,167,198,184,140,219,186,153,220,191,142,209,176,183,210,181,139,215,183,181,232,138,155,232,148,180,238,131,142,229,134,188,228,133,158,249,154,166,250,159,132,255,159,129,240,144,147,245,149,175,246,233,232,139,235,217,140,239,202,129,224,211,130,229,224,135,230,198,152,250,198,157,253,238,149,216,222,147,240,201,159,202,201,169,201,201,170,207,241,175,204,217,160,194,210,165,199,198,49,63,35,44,118,54,43,49,49,177,209,248,178,213,254,183,214,22,250,253,236,252,246,243,254,246,241,233,239,225,239,240,241,234,228,234,252,248,250,238,248,224,251,228,229,230,232,225,230,207,217,215,200,201,202,194,217,208,198,205,206,210,194,219,196,222,223,202,203,219,210,211,201,215,204,216,222,197,195,199,214,184,162,184,189,177,161,173,160,167,177,165,176,179,162,183,177,165,182,189,173,182,176,184,181,166,167,160,174,181,184,187,190,131,142,243,233,130,160,175,172,182,170,175,175,252,231,206,207,153,180,182,173,187,177,168,240,158,182,190,182,162,191,232,165,10,88,92,80,66,74,17,15,86,70,88,85,11,70,72,76,93,85,2,85,91,89,72,6,16,13,12,30,70,9,62,63,54,105,122,55,52,47,95,104,118,46,67,110,105,108,109,96,32,59,91,118,112,107,121,115,102,62,68,104,102,114,46,53,130,205,233,143,223,237,137,210,254,132,205,245,46,51,48,53,37};
// Each byte is XORed with its own index and with 170, so for index 1 the mask is 1 XOR 170 = 171.
// The cast keeps only the low byte, so from index 256 onward the index effectively wraps; at index
// 300 the mask is 44 XOR 170 = 134. Since XOR undoes itself, the stored array is the UTF-8 bytes
// with the same masks applied.
for(int i=0;i<c.Length;i++)c[i]=(byte)(c[i]^i^170);
EncodedData=c;}}}
