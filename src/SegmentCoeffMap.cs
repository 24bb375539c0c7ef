namespace ModelFramework
{
   /// <summary>
   /// This class provide a creation and configuration interface for a Segment Coefficient
   /// ModelManager Configuration object.
   /// </summary>
   public class SegmentCoeffMap
    {
       #region Properties
        public int WhichSegmentDefinition { get; set; }
        public string WhichVector { get; set; }
        public int VectorOffset { get; set; } 

        /// <summary>
        /// A public field with no constructor setting, so it stays null until a caller assigns it.
        /// </summary>
        public double[,] Coefficients = null;

        #endregion
        #region Constructors
        public SegmentCoeffMap() { }

        #endregion

    }        

}
