/*
 * Holds one damper's name and its activation and deactivation times, all kept as text.
 */
namespace PBV8015.Models
{
    public class DamperTimes
    {
        public string DamperName
        {
            get; set;
        }
        public string ActivationTime
        {
            get; set;
        }
        public string DeactivationTime
        {
            get; set;
        }
    }
}
