/*
 * Shows a five-frame inkpot countdown by choosing tk2d sprites named inkpot_ plus a two-digit
 * number.
 */
using UnityEngine;

namespace Cyvibex.TaskScripts.Common
{
    public class animInkpot : MonoBehaviour
    {
        int inxSpr = 5;
        int iCount = 1;

        public void animNext()
        {
            inxSpr--;
            if (inxSpr <= 0) inxSpr = 5;

            string tmp = "00" + inxSpr.ToString();
            // Adding "00" and keeping the last two characters pads the number, so 5 becomes "05".
            GetComponent<tk2dSprite>().SetSprite("inkpot_" + tmp.Substring(tmp.Length - 2, 2));
        }

        public void animStart()
        {
            GetComponent<tk2dSprite>().SetSprite("inkpot_05");
            inxSpr = 5;
        }

        public void animFrame(int iFrame)
        {
            // iCount rises by at most one per call: with iCount 1, frame 7 gives −2, so iCount
            // becomes 2 and sprite 03 is shown.
            if ((5 * iCount - iFrame) < 0) iCount++;
            inxSpr = (5 * iCount - iFrame);
            string tmp = "00" + inxSpr.ToString();
            GetComponent<tk2dSprite>().SetSprite("inkpot_" + tmp.Substring(tmp.Length - 2, 2));
        }
    }

}
