namespace DiskSpaceCleaner.Data.Entities
{
    /// <summary>
    /// An activation accepted by the server for one machine; the key is stored encrypted.
    /// </summary>
    public class Activation
    {
        public int Id { get; set; }
        public string ActivationKey { get; set; } = string.Empty;
        public string HardwareId { get; set; } = string.Empty;
        public DateTime ActivationDate { get; set; }
    }
}
