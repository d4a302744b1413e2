namespace GiftBox.Common
{
    public enum GdprStatus
    {
        /// <summary>
        /// The member value is one more than the agreement code in the trailing comments.
        /// </summary>
        UnKnownGDPR = 0,    //wait to user select Agree/Disagree. //default value
        DisagreeGDPR = 1,   //0: NO: disagree GDPR agreement
        AgreeGDPR = 2,      //1: YES: agree GDPR agreement
    }
}
