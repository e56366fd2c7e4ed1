/*
 * Pairs an image object with its tweeners and an optional callback: Prepare plays each tweener
 * forward, and Update invokes the callback if set.
 */
using UnityEngine;

namespace Story {
    public class StoryImage {
        public GameObject image;

        private System.Action updateAction;
        private UITweener[] tweeners;

        public StoryImage(GameObject image, System.Action updateAction) {
            this.image = image;
            this.updateAction = updateAction;
            // Collected once here, so tweeners added to the image afterwards are not played by
            // Prepare.
            tweeners = image.GetComponents<UITweener>();
        }
        public void Prepare() {
            foreach (UITweener tweener in tweeners) {
                tweener.PlayForward();
            }
        }

        public void Update() {
            if (updateAction != null) {
                updateAction();
            }
        }

        public void SetActive(bool active) {
            image.SetActive(active);
        }
    }
}
