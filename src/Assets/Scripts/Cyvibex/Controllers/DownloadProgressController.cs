/*
 * Shows a download percentage on a child "Progress" label, accepting only values from 0 to 100
 * that rise above the last one shown. Start resets the stored value and finds the label, then
 * UpdateProgress rewrites it.
 */
using System;
using UnityEngine;

namespace Cyvibex.Controllers
{
    public class DownloadProgressController : MonoBehaviour
    {
        private int currentProgress;
        /// <summary>
        /// Null when there is no "Progress" child or that child lacks the component; progress is
        /// still recorded then.
        /// </summary>
        private ISunText progressTextMesh;
        
        private void Start()
        {
            this.currentProgress = 0;
            var progressTransform = this.transform.Find("Progress");
            if (progressTransform != null)
            {
                this.progressTextMesh = progressTransform.gameObject.GetComponent<ISunText>();
            }
        }
        
        public void UpdateProgress(int progress)
        {
           if (progress is >= 0 and <= 100)
            {
                // Only strictly higher values apply: 40 after 60 is ignored, and a first 0 changes
                // nothing.
                if (progress > this.currentProgress)
                {
                    if (this.progressTextMesh != null)
                    {
                        this.progressTextMesh.text = Convert.ToString(progress) + "%";
                    }
                    this.currentProgress = progress;
                }
            } 
            else
            {
                Debug.LogWarning("Progress value is out of range: " + Convert.ToString(progress) + ", doing nothing.");
            }
        }
    }
}
