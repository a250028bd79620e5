/*
 * Lists PKI status codes; with no explicit values they run from 0 for Granted through 5 for
 * RevocationNotification.
 */
using System.Runtime.InteropServices;

namespace Org.BouncyCastle.Asn1.Cmp
{
	[ComVisible(true)]
	public enum PkiStatus
	{
		Granted,
		GrantedWithMods,
		Rejection,
		Waiting,
		RevocationWarning,
		RevocationNotification
	}
}
