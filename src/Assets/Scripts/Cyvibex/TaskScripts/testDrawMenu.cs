using UnityEngine;
using Cyvibex.TaskScripts.Common;
using Cyvibex.Utils;

namespace Cyvibex.TaskScripts
{
    public class testDrawMenu : MonoBehaviour
    {

        Transform tDrawMenu;//трансформ
        DrawMenu sctDrawMenu;//скрипт управления холстом рисования

        void InitDrawMenu()
        {
            float height = Camera.main.orthographicSize * 2;         //размер видимости камеры по высоте соответствует размеру картинки в world
            // GameObject.Find only returns active objects, so an inactive or missing DrawMenu
            // makes the .transform access throw.
            tDrawMenu = GameObject.Find("DrawMenu").transform;       //трансформ главного меню
            tDrawMenu.position = new Vector3(0, -height / 2, -20);   //устанавливаем левый нижний угол экрана
            sctDrawMenu = tDrawMenu.GetComponent<DrawMenu>();        //скрипт главного меню
            sctDrawMenu.Init();                                      //инициализация функций меню
        }
    }
}
