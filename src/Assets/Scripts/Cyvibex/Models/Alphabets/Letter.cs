/*
 * Models one letter of an alphabet parsed from JSON, owning images that each point back to it, and
 * offers the first or a random image, or null when there are none. The alphabet must be set before
 * parsing, since each Image builds its path from it.
 */
using System;

using UnityEngine;
using SimpleJSON;
using UnityEngine.Assertions;

namespace Cyvibex.Models.Alphabets {
    public class Letter {
        public Alphabet alphabet;
        public int letterId;
        public string letter;
        public Image[] images;

        public Letter(Alphabet alphabet_) {
            alphabet = alphabet_;
        }

        public Letter(Alphabet alphabet_, string json) {
            alphabet = alphabet_;
            UpdateFromJson(json);
        }

        public Image RandomImage {
            get {
                Image res = null;
                
                if(images.Length > 0) {
                    // Four slots per image, divided back by four, keep each image equally likely:
                    // with 3 images the roll runs from 0 to 11 and roll 7 picks index 1.
                    int roll = UnityEngine.Random.Range(0, images.Length * 4);
                    res = images[Mathf.FloorToInt(roll / 4.0f)];
                }

                return res;
            }
        }

        public Image FirstImage {
            get {
                Image res = null;

                if(images.Length > 0){
                    res = images[0];
                }

                return res;
            }
        }

        /**
         * {"id":,"letter":"","images":[...]}
         */
        public void UpdateFromJson(string json) {
            var root = JSONNode.Parse(json);
            letterId = (int)(root["id"].AsFloat);
            letter = root["letter"].Value;
            var imgs = root["images"];
            // Without an images array the existing images are left unchanged; each element is
            // turned back into a JSON string for Image to parse.
            if (imgs != null && imgs.IsArray) {
                images = new Image[imgs.AsArray.Count];
                for (var i = 0; i < imgs.AsArray.Count; i++) {
                    images[i] = new Image(this, imgs.AsArray[i].ToString());
                }
            }
        }
    }
}
