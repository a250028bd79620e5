/*
 * Holds a PGP secret subkey together with its matching public subkey and a link to a parent secret
 * key. The constructor swaps the inherited key entity for a new one and creates a public subkey
 * that points back to this object. Copying runs through Assign, which accepts only subkeys and
 * leaves the copy without a parent.
 */
namespace SBPGPKeys {
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Runtime.InteropServices;
    using SBSHA2;
    using SBUtils;
    using SBRSA;
    using SBConstants;
    using SBCryptoProv;
    using SBPGPEntities;
    using SBPGPKeys;
    using SBSharedResource;
    using SBASN1;
    using SBCustomCertStorage;
    using SBHashFunction;
    using SBMath;
    using SBASN1Tree;
    using SBPKCS12;
    using SBX509;
    using SBEncoding;
    using SBPublicKeyCrypto;
    using SBPGPExceptions;
    using System.Runtime.CompilerServices;
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto), ComVisible(true)]
    public class TElPGPSecretSubkey : TElPGPCustomSecretKey {
        
        // Private fields
        internal TElPGPSecretKey FSupkey;
        
        internal TElPGPPublicSubkey GetPublicKey() {
            // The as-cast yields null if the stored public key is not a public subkey.
            return FPublicKey as TElPGPPublicSubkey;
        }
        
        public TElPGPSecretSubkey() {
            // Frees the entity already held in FKey before a new one is installed, so the old one
            // is not left behind.
            object oldKey = FKey;
            SBUtils.__Global.FreeAndNil(ref oldKey);
            FKey = oldKey as SBPGPEntities.TElPGPSecretKeyEntity;
            FKey = new SBPGPEntities.TElPGPSecretKeyEntity(true);
            FSupkey = null;
            FPublicKey = new TElPGPPublicSubkey();
            // This back-link lets the public subkey reach this secret subkey.
            FPublicKey.FSecretKey = this;
        }
        
        public override void Assign(TElPGPCustomSecretKey Source) {
            base.Assign(Source);
            // The base copy runs before this check, so a source of the wrong type is partly copied
            // before the exception.
            if (!(Source is TElPGPSecretSubkey)) {
                throw new SBPGPExceptions.EElPGPInvalidTypeCastException("Invalid type cast");
            }
            // The parent link is not copied, so the copy starts detached.
            FSupkey = null;
        }
        
        public override void AssignTo(TElPGPCustomSecretKey Dest) {
            if (Dest is TElPGPSecretSubkey) {
                (Dest as TElPGPSecretSubkey).Assign(this);
            } else {
                throw new SBPGPExceptions.EElPGPInvalidTypeCastException("Invalid type cast");
            }
        }
        
        // Public properties
        public TElPGPSecretKey Supkey {
            get {
                // This is null until something sets FSupkey, because neither the constructor nor
                // Assign gives it a value.
                return FSupkey;
            }
        }
        
        public TElPGPPublicSubkey PublicKey {
            get {
                return GetPublicKey();
            }
        }
    }
}
