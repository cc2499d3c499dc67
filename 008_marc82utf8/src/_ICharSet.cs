namespace marc82utf8
{
    interface _ICharSet
    {
        /// <summary>
        /// This is the number of chars that make up one code in this set; Lookup and Combining
        /// refuse input of any other length.
        /// </summary>
        int CharSize
        {
            get;
        }
        bool Combining(string c);
        /// <summary>
        /// Returns '\0' for a code the set does not map.
        /// </summary>
        char Lookup(string c);  // marc char codes are always char-width * 8bit wide
        string Name
        {
            get;
        }
    }
}
