/*
 * One warranty service record for a serial number, as returned in the array from
 * InfoService.getServices; text fields default to empty strings.
 */
namespace QuaroTia.WPF.Service
{
    public class WarrantyModel
    {
        public int Id { get; set; }
        public string SnCode { get; set; } = string.Empty;
        public string ServiceProduct { get; set; } = string.Empty;
        public string PurchasedTime { get; set; } = string.Empty;
        public string ValidendTime { get; set; } = string.Empty;
        public string ServiceCode { get; set; } = string.Empty;
        public int IsDisplay { get; set; }
    }
}
