/*
 * Holds one hex-encoded key string as an internal compile-time constant.
 */
namespace JaltaTia.PPTCompLibrary.Security
{
    /// <summary>
    /// Being const, the value is copied into each referencing call site at compile time.
    /// </summary>
    internal class PublicKey
    {
		/// <summary>
		/// Public key for the composition engine
		/// </summary>
		internal const string Key = "00240000048000009400000006020000002400005253413100040000010001002709CE6F2693CF0ACA86EBA8D7F92DF55F94923BBC620BCB365F8478CCA38305A65B21B9ECE9FA023D6746C0829C13F2F3623F5B15AC3473D71FD3518BBC6A2A69F1FE69A35C1CF643D50C575B51CF965C247566D6E3A7654F4901BFF8CE5139EC4BA0DC2DE772E5C0342E27A8B576633455B5D20F13FB9EA63A2E4D30C3F7CB";
    }
}
