/*
 * Renews one server license checkout each time a Timer fires CallUpdate, using the handle, the
 * unit count and its own copy of the challenge given by LicenseManager, which disposes the timer
 * at check-in.
 */
namespace Bravilio.Licensing
{
    public class Updater
    {

        private int lshandle;
        private uint unitsReqd;
        private SLMAPICALLS.CHALLENGE lschallenge;

        public int Lshandle
        {
            get { return lshandle; }
            set { lshandle = value; }
        }

        public uint UnitsReqd
        {
            get { return unitsReqd; }
            set { unitsReqd = value; }
        }

        public SLMAPICALLS.CHALLENGE Lschallenge
        {
            get { return lschallenge; }
            set { lschallenge = value; }
        }

        public Updater(int lshandle, uint unitsReqd, SLMAPICALLS.CHALLENGE lschallenge)
        {
            Lshandle = lshandle;
            UnitsReqd = unitsReqd;
            Lschallenge = lschallenge;
        }

        public void CallUpdate(object data)
        {
            var lsreturnhandle = 0;
            // Runs on a thread-pool thread at every tick, and the challenge is passed by ref, so
            // any change LSUpdate makes persists in this Updater for later renewals.
            SLMAPICALLS.LSUpdate(lshandle, unitsReqd, ref lsreturnhandle, "", ref lschallenge);
        }
    }
}
