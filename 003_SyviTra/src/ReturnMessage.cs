namespace SyviTra
{
    /// <summary>
    /// Two messages are equal only when Message, Result and AffectedId all match.
    /// </summary>
    public struct ReturnMessage
    {
        /// <summary>
        /// Message to be displayed on UI
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Related to how message will be displayed
        /// </summary>
        public Common.LicenseOperation Result { get; set; }

        /// <summary>
        /// It is the id of license edited/deleted/... 
        /// </summary>
        public int AffectedId { get; set; }

        public override bool Equals(object obj)
        {
            ReturnMessage tmp = (ReturnMessage)obj;
            bool res = Message == tmp.Message && Result == tmp.Result && AffectedId == tmp.AffectedId;
            // For a struct, base.Equals also compares every field, so both checks must pass.
            if (base.Equals(obj))
                return res;
            return false;
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
