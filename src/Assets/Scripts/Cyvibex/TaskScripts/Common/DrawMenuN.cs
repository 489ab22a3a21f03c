/*
 * Runs a drawing toolbar with a colour palette and an instrument menu, and tracks the chosen
 * colour, draw mode and brush size for the drawing code to read through PicColor, eDrawMode and
 * BrushSize. Init must run first: it finds the InstrumMenu and PalleteMenu children, fills the
 * palette swatches, takes the first swatch as the colour and selects the paint tool. Update turns
 * a click into a choice only when the press and the release both land on the same kind of item:
 * colour swatches have "color_" in their names and tools have "instr_". Each choice goes through
 * SelectInst and UpdateInstrumentsPanel, which tint the tool icons with the current colour's
 * sprite and highlight the chosen tool.
 */
using System;
using UnityEngine;

using Cyvibex.Models.Tasks;

namespace Cyvibex.TaskScripts.Common
{
    public class DrawMenuN : MonoBehaviour{
	    /// <summary>
	    /// Current mode, read through eDrawMode. SelectInst sets it, and ResetDrawMode returns it
	    /// to None.
	    /// </summary>
	    private Cyvibex.Utils.ColorUtils.DrawMode drawMode;
        private Transform trColor;
        private Transform trInsrum;
        private Transform trInstrumMenu;
        private Transform trPalleteMenu;
        public Cyvibex.Utils.ColorUtils.DrawMode eDrawMode { get { return drawMode; } }
	    private Color picColor;
        [HideInInspector]
        public int picInstrum;
        private bool bPicColor = false;
        private bool bPicInstr = false;
        private tk2dSprite[] tk2dColors;
	    private bool isColorSelMouseDown = false;
	    private bool isInstrSelMouseDown = false;
        /// <summary>
        /// While true, presses and releases on "instr_" colliders are ignored, so the tool cannot
        /// change.
        /// </summary>
        private bool instrFreese = false;
        private Transform instrFillTrf;
        private Transform instrFillHlTrf;

        /// <summary>
        /// Set from the task in Init. When true, the fill button is drawn as a pencil and paints
        /// with brush size 16 instead of filling.
        /// </summary>
        private bool _drawingOnly = false;

        /// <summary>
        /// Highlight frame in the palette; its local x is moved to the x of the chosen swatch.
        /// </summary>
        private Transform ccontour;

    public Color PicColor { get { return picColor; } }
        private bool isColorMouseDown = false;
    private bool isInstrumMouseDown = false;

    /// <summary>
    /// Blocks a second press from being handled until the button is released.
    /// </summary>
    private bool butt0down;
        /// <summary>
        /// Holds the 14 palette colours for GetRandomColor.
        /// </summary>
        private Color[] _arColor;

        /// <summary>
        /// Clears only the mode and the icon highlight: every "contur" and "color" sprite in the
        /// instrument menu becomes fully transparent. The chosen tool and colour fields keep their
        /// values.
        /// </summary>
        public void ResetDrawMode()
        {
            this.drawMode = Cyvibex.Utils.ColorUtils.DrawMode.None;
            foreach (var item in trInstrumMenu.GetComponentsInChildren<tk2dSprite>())
            {
                if (item.name == "contur" || item.name == "color")
                {
                    item.color = new Color(1, 1, 1, 0);
                    continue;
                }
            }
        }

    private void Start(){
    }

        public void Init(TaskColorizeImage task)
        {
            // Children are looked up by name, and a missing child makes the following lines throw.
            this.trInstrumMenu = transform.Find("InstrumMenu"); ;
            this.instrFillTrf = trInstrumMenu.Find("instr_f");
            this.instrFillHlTrf = this.instrFillTrf.Find("contur");

            this._drawingOnly = task.drawingOnly;

            // In drawing-only tasks the fill button shows pencil sprites, which match the Paint
            // behaviour that SelectInst gives it.
            string spriteId = this._drawingOnly ? "pencil" : "instr_fill";
            string spriteHLId = this._drawingOnly ? "pencil_highlight" : "instr_fill_highlight";
            this.instrFillTrf.GetComponent<tk2dSprite>().SetSprite(spriteId);
            this.instrFillHlTrf.GetComponent<tk2dSprite>().SetSprite(spriteHLId);
            
            trPalleteMenu = transform.Find("PalleteMenu");;
     		// Links palette dragging to the instrument menu. freeze is cleared at the end, once a
     		// colour and a tool are chosen.
     		trPalleteMenu.GetComponent<Cyvibex.Handlers.AreaDrag>().Init(trInstrumMenu, false);
        	this.ccontour=trPalleteMenu.Find("contour");
        	tk2dColors=trPalleteMenu.GetComponentsInChildren<tk2dSprite>();

		    // Must run after tk2dColors is filled, because it writes a colour into each swatch
		    // after the first.
		    SetColorPallete14();

	     	// trColor must be set before SelectInst, which reads its sprite id to tint the tool
	     	// icons.
	     	trColor=tk2dColors[0].transform;
		    picColor = trColor.GetComponent<itemColor>().uColor;
     
            SelectInst("instr_p");
            
     		trPalleteMenu.GetComponent<Cyvibex.Handlers.AreaDrag>().freeze=false;    
        }
     	
		public void SetPauseDraw(bool value)
		{
			// A disabled MonoBehaviour gets no Update calls, so while paused every click is
			// ignored.
			this.enabled = !value;
		}
	        
	
        private void Update(){
            Vector3 mPos = InputS.mousePosition;
        // On the press frame this only records what kind of item was under the pointer. The choice
        // is made on release.
        if (Input.GetMouseButtonDown(0) && !butt0down) {
            butt0down = true;
            RaycastHit hit;
            // When nothing is hit, hit stays default and its collider is null, so no flag is set.
            Physics.Raycast(Camera.main.ScreenPointToRay(mPos), out hit, CyvibexController.RayDistance);
            if(hit.collider!=null) {
                if(hit.collider.name.IndexOf("color_")>-1) isColorMouseDown=true;
                else if(hit.collider.name.IndexOf("instr_")>-1 && !instrFreese) isInstrumMouseDown=true;
            }
            return;
        }
        

        // On release a swatch is picked only if the press also began on a swatch and the palette
        // is not being dragged. Dragging the palette therefore never changes the colour.
        if (Input.GetMouseButtonUp(0)) {
            butt0down=false;
            RaycastHit hit;
            Physics.Raycast(Camera.main.ScreenPointToRay(mPos), out hit, CyvibexController.RayDistance);
            if(hit.collider) {
     			if(hit.collider.name.IndexOf("color_")>-1 && isColorMouseDown && !trColor.parent.GetComponent<Cyvibex.Handlers.AreaDrag>().isDrag){
                    isColorMouseDown=false;
     				bPicColor=true;
			        trColor=hit.collider.transform;
                    // Only x changes, so the highlight keeps its row and depth.
                    Vector3 pos = ccontour.localPosition;
                    pos.x = trColor.localPosition.x;
                    ccontour.localPosition = pos;
				}
     			else if(hit.collider.name.IndexOf("instr_")>-1 && isInstrumMouseDown){
					isInstrumMouseDown=false;
          			if(!instrFreese){
						bPicInstr=true;
                      	instrumName=hit.collider.name;
			         	trInsrum=hit.collider.transform;
                    }
                }		
            }
		
            isInstrSelMouseDown = false;    
            isColorSelMouseDown = false;
        
      	    // After a tool pick the colour is reread from trColor and any pending colour pick is
      	    // dropped, because SelectInst already tints the icons.
      	    if(bPicInstr) {
            	SelectInst(instrumName);
     			picColor = trColor.GetComponent<itemColor>().uColor;
	      		bPicColor = false;
     		}
		
     		// A colour pick keeps the current tool and tints every icon with the new swatch's
     		// sprite.
     		if(bPicColor && !trColor.parent.GetComponent<Cyvibex.Handlers.AreaDrag>().isDrag){
     			picColor = trColor.GetComponent<itemColor>().uColor;
                bPicColor = false;
                UpdateInstrumentsPanel(null, trColor.GetComponent<tk2dSprite>().spriteId);
	   		} 
      	}
   }

        /// <summary>
        /// A null or empty name keeps the tool highlighted before. Every "color" icon gets the
        /// swatch sprite at alpha 0.3 and every "contur" outline is hidden. Then both sprites of
        /// the chosen tool are made opaque.
        /// </summary>
        private void UpdateInstrumentsPanel(string instrumName, int colorSpriteId)
        {
            if (!string.IsNullOrEmpty(instrumName))
            {
                trInsrum = trInstrumMenu.Find(instrumName);
            }

            var tks = trInstrumMenu.GetComponentsInChildren<tk2dSprite>();
            foreach (var tk in tks)
            {
                if (tk.name == "contur")
                    tk.color = new Color(1, 1, 1, 0f);

                if (tk.name == "color")
                {
                    tk.color = new Color(1, 1, 1, 0.3f);
                    tk.spriteId = colorSpriteId;
                }
            }

            // trInsrum is null until a tool has been found, and in that case every icon stays
            // dimmed.
            if (trInsrum)
            {
                tk2dSprite tkI = trInsrum.Find("contur").GetComponent<tk2dSprite>();
                tk2dSprite tkb = trInsrum.Find("color").GetComponent<tk2dSprite>();
                Color v = new Color(1, 1, 1, 1f);
                tkb.color = v;
                tkI.color = v;
            }
        }


        private string instrumName = "";

        /// <summary>
        /// Brush size of the paint tool. SelectInst changes it for each tool.
        /// </summary>
        private int brushSize = 32;
        public int BrushSize { get { return brushSize; } }

        /// <summary>
        /// "instr_p" gives Paint with size 32, and "instr_f" gives Fill, or Paint with size 16 in
        /// drawing-only tasks. Fill keeps the previous brush size. Other names leave mode and size
        /// as they are but still refresh the panel.
        /// </summary>
        private void SelectInst(string instrumName) {
            bool isColorValid = true;
     		switch(instrumName){
				case "instr_p":
                    this.drawMode = Cyvibex.Utils.ColorUtils.DrawMode.Paint;
                        brushSize = 32;
                    break;

				case "instr_f":
                    if (this._drawingOnly)
                    {
                        this.drawMode = Utils.ColorUtils.DrawMode.Paint;
                        this.brushSize = 16;
                    }
                    else
                    {
                        this.drawMode = Utils.ColorUtils.DrawMode.Fill;


                    }

                    break;
			}
			
            if (isColorValid)
            {
                UpdateInstrumentsPanel(instrumName, trColor.GetComponent<tk2dSprite>().spriteId);
            }
        }

        public Color GetRandomColor() {
            
            // Unity's integer Range leaves out its upper bound, so the index is 1 to 13 and
            // _arColor[0] is never returned.
            var cId = UnityEngine.Random.Range(1, 14);

            return this._arColor[cId];
        }
        
        /// <summary>
        /// Swatch 0 keeps its prefab colour. The array colours go to swatches from index 1 on, so
        /// tk2dColors[1] gets arColor[0]. More than 15 sprites would run past the 14 entries.
        /// </summary>
        private void SetColorPallete14()
        {
            var arColor = new Color[] {
                Cyvibex.Utils.ColorUtils.HexToColor("F7CC1F", ""), // 1
                Cyvibex.Utils.ColorUtils.HexToColor("EC7D23", ""), // 2
                Cyvibex.Utils.ColorUtils.HexToColor("D04E7B", ""), // 3
                Cyvibex.Utils.ColorUtils.HexToColor("F22705", ""), // 4
                Cyvibex.Utils.ColorUtils.HexToColor("74CFDB", ""), // 5
                Cyvibex.Utils.ColorUtils.HexToColor("3D93D3", ""), // 6
                Cyvibex.Utils.ColorUtils.HexToColor("725795", ""), // 7
                Cyvibex.Utils.ColorUtils.HexToColor("86BD5C", ""), // 8
                Cyvibex.Utils.ColorUtils.HexToColor("638C45", ""), // 9
                Cyvibex.Utils.ColorUtils.HexToColor("F1D2B6", ""), // 10
                Cyvibex.Utils.ColorUtils.HexToColor("8B5E3C", ""), // 11
                Cyvibex.Utils.ColorUtils.HexToColor("FFFFFF", ""), // 13
                Cyvibex.Utils.ColorUtils.HexToColor("424344", ""), // 14
                Cyvibex.Utils.ColorUtils.HexToColor("C2C2C2", "")  // 12
            };

            this._arColor = arColor;
            var j = 0;
            for (var i = 1; i < tk2dColors.Length; i++)
            {
                tk2dColors[i].GetComponent<itemColor>().uColor = arColor[j];
                j++;
            }

        }
    }
}
