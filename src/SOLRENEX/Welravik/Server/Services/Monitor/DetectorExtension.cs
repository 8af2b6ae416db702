/*
 * Copies the stored email and SMS notification flags from a saved rule onto a detector.
 */
namespace SOLRENEX.Welravik.Server.Services.Monitor
{
    public static class DetectorExtension
    {
        public static void Assign(this Detector detector, Rule settings)
        {
            detector.Email = settings.Email;
            detector.Sms = settings.Sms;
        }
    }
}
