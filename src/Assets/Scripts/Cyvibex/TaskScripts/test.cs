/*
 * Loads a picture onto a collider quad and lets a left click either toggle the visibility of every
 * pixel that shares the clicked colour, or stamp a brush onto it. Start measures the camera's
 * visible world size. InitImage then builds the quad, adds a MeshCollider and rewrites alpha
 * 241–254 to 1 to mark paintable pixels. Update raycasts on each press, reloads the scene when the
 * "Restart" collider is hit, and on "imagePaint" dispatches by idrawMode. Both click paths edit
 * the texture the quad's material displays, so each edit shows after Apply.
 */
using UnityEngine;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
    public class test : MonoBehaviour
    {
        /// <summary>
        /// Pairs a Color with a separate integer alpha value.
        /// </summary>
        public struct areaColor//для хранения цвета и альфа цвета картинки
        {
            public Color arColor;
            public int arAlfa;
        }

        float ScreenHeight;//высота экрана
        float ScreenWidth;//длина экрана
        GameObject[] svgPics;//картинки - полутоновые и разноцветные
        /// <summary>
        /// 0 makes a click toggle every pixel that has the clicked RGB between alpha 1 and 252; 1
        /// makes a click stamp brushTex in blue.
        /// </summary>
        int idrawMode=1;
        public Texture2D brushTex;//текстура под кисть
        public Texture2D texPaint;// битовая карта полутоновая 24 бита

        Transform tDrawMenu;//трансформ
        DrawMenu sctDrawMenu;//скрипт управления холстом рисования
        GameObject imagePaint;//изоображение которое рисуем
        Texture2D tmpTexture;
        // Use this for initialization
        void Start()
        {
            // Orthographic size is half the visible height in world units, so size 5 gives a
            // height of 10 and, at aspect 1.6, a width of 16.
            ScreenHeight = Camera.main.orthographicSize * 2;             //размер видимости камеры по высоте соответствует размеру картинки в world
            ScreenWidth = ScreenHeight * Camera.main.aspect;             //пропорциональный размер видимости камеры по длине
            // InitImage uses ScreenWidth, so it must run after the two lines above.
            InitImage();
        }
        void InitImage()
        {
            
            // The same 2489 width passed here is used below to compute the scale.
            imagePaint = TaskUtils.CreateSpriteQuad(texPaint, new Vector2(2489, 2541),null);//создает твердотельный сложный объект под полутоновую битовую карту
            ///создадим твердое тело, а если быть точнее коллайдер под битовую полутоновую карту        
            Vector3 pp = imagePaint.transform.position;
            pp.z = -100;
            imagePaint.transform.position = pp;
            // RaycastHit.textureCoord is only filled in for mesh colliders, and Update needs it to
            // find the clicked pixel.
            imagePaint.AddComponent<MeshCollider>();
            // Update compares collider names against this exact name.
            imagePaint.name = "imagePaint";
            // Uniform scale of ScreenWidth/2489; with ScreenWidth 16 that is about 0.00643 on both
            // x and y, so the quad keeps its proportions.
            float scall = ScreenWidth / 2489f;
            imagePaint.transform.localScale = new Vector3(scall, scall, 1); //масштабируем коллайдер

            // Works on the texture the material actually shows, which is the texture the click
            // handlers later edit too.
            Texture2D textTmp = imagePaint.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            Color32[] colors = textTmp.GetPixels32();
            Color32[] newColors = new Color32[colors.Length];
            for (int j = 0; j < colors.Length; j++)
            {
                newColors[j] = colors[j];
                // Alpha strictly between 240 and 255 (241–254) becomes 1, marking the pixel as
                // paintable; alpha 255 and alpha 240 or below stay unchanged. Later only alpha-1
                // pixels accept brush paint, and the toggle mode swaps them with 252.
                if (colors[j].a > 240 && colors[j].a < 255)//Затираем почти все цвета, которые не относятся к наборам для определенных штрихов
                {
                    newColors[j].a = 1;
                }

            }
            // SetPixels32 only changes the CPU copy; Apply without a mipmap update sends it to the
            // GPU so the change is visible.
            textTmp.SetPixels32(newColors);//переносим результат в картинку
            textTmp.Apply(false);

        }
        /// <summary>
        /// Moves the object named DrawMenu to x 0 on the bottom edge of the camera view (y =
        /// -height/2) at z -20, then initialises its DrawMenu component.
        /// </summary>
        void InitDrawMenu()
        {
            float height = Camera.main.orthographicSize * 2;         //размер видимости камеры по высоте соответствует размеру картинки в world
            tDrawMenu = GameObject.Find("DrawMenu").transform;       //трансформ главного меню
            tDrawMenu.position = new Vector3(0, -height / 2, -20);   //устанавливаем левый нижний угол экрана
            sctDrawMenu = tDrawMenu.GetComponent<DrawMenu>();        //скрипт главного меню
            sctDrawMenu.Init();                                      //инициализация функций меню
        }
        // Update is called once per frame
        void Update()
        {
            Vector3 mousePosition = InputS.mousePosition;
            // Only the frame of the left-button press is handled; holding or dragging does nothing
            // here.
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                // The ray ends at CyvibexController.RayDistance; a click that hits nothing within
                // that range is ignored.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(mousePosition), out hit, CyvibexController.RayDistance))
                {
                    if (hit.collider.name == "Restart")
                    {
                        Application.LoadLevel(Application.loadedLevel);
                    }
                    if (hit.collider.name == "imagePaint")
                    {
                        // Mode 0 toggles a whole colour set; mode 1 paints with the brush.
                        if (idrawMode == 0)
                        {

                            Texture2D texc = imagePaint.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
                            Vector2 pix = hit.textureCoord;
                            // textureCoord runs from 0 to 1, so on a 2489-pixel-wide texture u =
                            // 0.5 gives x = 1244 after truncation.
                            Vector2 clickPos = new Vector2((int)(pix.x * texc.width), (int)(pix.y * texc.height));
                            print(clickPos);
                            // The clicked colour is read once before the loop, so every comparison
                            // uses the colour as it was before this click.
                            Color32 tmpC = texc.GetPixel((int)clickPos.x, (int)clickPos.y);
                            Color32[] colors = texc.GetPixels32();
                            Color32[] newColors = new Color32[colors.Length];
                            for (int j = 0; j < colors.Length; j++)
                            {

                                newColors[j] = colors[j];
                                // Only RGB is compared. A pixel with the clicked RGB goes from
                                // alpha 1 to 252 or from 252 back to 1, so a second click on the
                                // same colour restores it; pixels with any other alpha are left
                                // alone.
                                if (colors[j].a == 1 && tmpC.r == colors[j].r && tmpC.g == colors[j].g && tmpC.b == colors[j].b)
                                {
                                    newColors[j].a = 252;
                                }
                                else if (colors[j].a == 252 && tmpC.r == colors[j].r && tmpC.g == colors[j].g && tmpC.b == colors[j].b)
                                {
                                    newColors[j].a = 1;
                                }

                            }
                            // The whole texture is written back and uploaded once, after the loop.
                            texc.SetPixels32(newColors);
                            texc.Apply(false);
                            return;
                        }
                        else if (idrawMode == 1)
                        {

                            Texture2D texc = imagePaint.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
                            Vector2 pix = hit.textureCoord;
                            Vector2 clickPos = new Vector2((int)(pix.x * texc.width), (int)(pix.y * texc.height));
                            print(clickPos);
                            // The brush is centred on the clicked pixel and paints in blue.
                            PaintBrushH(brushTex, texc, clickPos, Color.blue);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Stamps the non-white pixels of brushTexture onto originalTexture, centred at posB, but
        /// only where the target pixel's alpha byte is 1, so paint stays inside the sets InitImage
        /// marked.
        /// </summary>
        void PaintBrushH(Texture2D brushTexture, Texture2D originalTexture, Vector2 posB, Color paintColor)
        {

            Color32[] pixelsB = brushTexture.GetPixels32();
            int w = brushTexture.width;
            int h = brushTexture.height;
            for (int i = 0; i < pixelsB.Length; i++)
            {
                // Brush pixels are in row order, so index i maps to column i % w and row i / w; in
                // a 64-wide brush i = 130 is x 2, y 2, which lands at posB offset by 2 - 32 = -30
                // on both axes.
                int x = i % w;
                int y = i / w;
                if (pixelsB[i] != Color.white)
                {
                    // Color.blue has full alpha, so a pixel painted once reads back alpha 255 and
                    // is not painted again by later stamps.
                    if (((Color32)originalTexture.GetPixel((int)posB.x + x - w / 2, (int)posB.y + y - h / 2)).a == 1)
                    {
                        originalTexture.SetPixel((int)posB.x + x - w / 2, (int)posB.y + y - h / 2, paintColor);
                    }
                }
            }
            // One upload after the whole stamp rather than one per pixel.
            originalTexture.Apply(false);
        }
    }
}
