using MAPILib;



namespace JaltaTia.MAPI
{
    /// <summary>
    /// Contains the pointer to the MAPI Message Store
    /// </summary>
    public class MailStore : MapiProp
    {
        /// <summary>
        /// Null means the store was never opened or has been released. Disposed reports exactly
        /// this.
        /// </summary>
        private unsafe IMsgStore* pMdb;
        private string displayname;
        
        #region Properties
        /// <summary>
        /// True whenever the store pointer is null, including before it is first assigned.
        /// </summary>
        public unsafe bool Disposed { get { return (pMdb == null)? true : false; } }		
        /// <summary>
        /// Raw pointer, no reference added. Do not release it through this property.
        /// </summary>
        public unsafe IMsgStore* Interface { get { return this.pMdb; } }
        public string Name { get { return displayname; } }
        #endregion

        /// <summary>
        /// Takes over the reference held by store.
        /// </summary>
        internal unsafe MailStore(IMsgStore* store, string name)
            : base((IMAPIProp*)store)
        {
            pMdb = store;
            displayname = name;
        }

        public override unsafe void Dispose()
        {
            if (pMdb != null)
            {
                MAPILibrary.UlRelease(pMdb);
            }
            pMdb = null;
        }
    }
}
