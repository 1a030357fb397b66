/*
 * Builds the command text that rewrites timezone record 2 on a device, with tab-separated slot
 * fields for each weekday and three holiday groups. The caller's id fills the prefix, so 7 gives
 * C:7:DATA UPDATE timezone.
 */
namespace Servicio_IntegracionZKTecoProfaceX.Clases
{
    public class ZKTimeZone
    {
        public string UpdateMessage(int idMessage)
        {
            string retVal;

            retVal = string.Format("C:{0}:DATA UPDATE timezone TimezoneId=2\tSunTime1=2359\tSunTime2=0\tSunTime3=0\tMonTime1=2359\tMonTime2=0\tMonTime3=0\t",idMessage);
            retVal += "TueTime1=2359\tTueTime2=0\tTueTime3=0\tWedTime1=2359\tWedTime2=0\tWedTime3=0\tThuTime1=2359\tThuTime2=0\tThuTime3=0\tFriTime1=2359\tFriTime2=0\tFriTime3=0\tSatTime1=2359\tSatTime2=0\tSatTime3=0\tHol1Time1=0\tHol1Time2=0\tHol1Time3=0\tHol2Time1=0\tHol2Time2=0\tHol2Time3=0\tHol3Time1=0\tHol3Time2=0\tHol3Time3=0";
            return retVal;
        }
    }
}
