namespace Brareza.SoftwareManagement.Schedules
{
    /// <summary>
    /// An association with the weight the maintenance schedule gives it.
    /// </summary>
    public class Pair<TWeight, TAssociation>
    {
        public Pair(TWeight weight, TAssociation association)
        {
            Weight = weight;
            Association = association;
        }

        public TWeight Weight { get; private set; }
        public TAssociation Association { get; private set; }
    }
}
