/*
 * Adds precise building controls to the game's block editor. These are edits applied to each
 * placed block (offset, rotation, colour, scale, skin, pasting a loaded file), numeric rotation
 * and block-ID settings, snapping guide planes, gravity and time-scale changes, and three
 * draggable GUI windows. Text fields drawn in OnGUI only store strings and raise static apply
 * flags. Update later calls ExecuteOptions, which parses those strings with Parse, applies them
 * and clears the flags. NewBlockPlaced runs from the game's block-placed event and reads the same
 * static settings. Start loads settings from Configuration and OnDestroyDoesNotWork writes them
 * back under the same keys, so key names and the order of allPBP2GUI must stay aligned between the
 * two.
 */
using System;
using System.IO;
using System.Collections.Generic;
using spaar.ModLoader;
using spaar.ModLoader.UI;
using UnityEngine;

namespace PrecisionBuildingProject2
{
    /// <summary>
    /// One shared component instance reached through SingleInstance, whose Start, OnEnable, Update,
    /// LateUpdate and OnGUI are called by Unity. Most user settings live in static fields because
    /// the GUI lambdas in allPBP2GUI are instance field initializers, and C# does not let those
    /// refer to this, so they can only read and write static members.
    /// </summary>
    public class PrecisionBuilding : SingleInstance<PrecisionBuilding>
    {
        /// <summary>
        /// A transform in this list is passed over by NewBlockPlaced exactly once: List.Remove both
        /// finds and deletes the entry, so a second placement event for the same block is edited
        /// normally.
        /// </summary>
        public static List<Transform> blocksToIgnore = new List<Transform>();
        /// <summary>
        /// Refreshes the cached AddPiece and machine references after a scene change. When AddPiece
        /// exists but no machine is active yet, lookForMachine makes Update poll Machine.Active
        /// each frame until one appears. When AddPiece is missing, polling is switched off and
        /// activeMachine keeps whatever value it had before. The MachineObjectTracker is fetched
        /// only while the cached reference is still null.
        /// </summary>
        public void OnSceneWasLoaded(UnityEngine.SceneManagement.Scene from, UnityEngine.SceneManagement.Scene to) 
        {
            addPiece = SingleInstance<AddPiece>.Instance;
            lookForMachine = false;
            if (addPiece != null)
            {
                activeMachine = Machine.Active();
                lookForMachine = activeMachine == null;
                if (machineObjectTracker == null)
                {
                    machineObjectTracker = SingleInstance<MachineObjectTracker>.Instance;
                }
            }
        }
        private int blockCount = 0;
        /// <summary>
        /// Written by Update every frame: true while no BlockMapper instance has been cached yet,
        /// false once one has been found.
        /// </summary>
        public static bool improvedGUICanEnable = true;

        /// <summary>
        /// Handler for Game.OnBlockPlaced, subscribed in Start. It edits the just-placed block in a
        /// fixed order: offset move and rotation, colour, absolute scale, extra AddPiece rotation
        /// for the next placement, prefab skin, then paste. Most parse failures are caught per
        /// field and fall back to a default. Any other exception is logged with the block name and
        /// ends the handler, leaving the block with the edits made up to that point.
        /// </summary>
        public void NewBlockPlaced(Transform newBlockTransform)
        {
            if (blocksToIgnore.Remove(newBlockTransform)) return;
            // Holding left Alt places the block untouched, skipping every edit below, though an
            // ignored transform has already been removed from blocksToIgnore by then.
            if (Input.GetKey(KeyCode.LeftAlt)) return; //check if the alt key is being held
            if (newBlockTransform == null) return;  //if no block was placed, do no edits
            BlockBehaviour newBlock = newBlockTransform.GetComponent<BlockBehaviour>();
            // The error is logged and a new GenericBlock is used for the later steps that take a
            // BlockBehaviour, such as the colour and skin changes.
            if (newBlock == null) //if BlockBehaviour of block wasnt found, use GenericBlock.
            {
                ModConsole.AddMessage(LogType.Error, "错误：Could not find BlockBehaviour on the new block!", "");
                newBlock = new GenericBlock();
            }
            try
            {
                if (offsetPlace) //place block at an offset of where it was placed
                {
                    // Seven values: indices 0–2 are the position offset, 3–5 the rotation axis and
                    // 6 the angle in degrees about that axis. An entry that fails to parse stays
                    // 0, so a bad position field means no move on that axis and a bad angle means
                    // no rotation at all.
                    float[] offsetPlaceFloat = new float[7];
                    for (int i = 0; i < 7; i++)
                    {
                        // The cleaned text is written back into offsetPlaceString, so the GUI
                        // field shows it from then on; a comma becomes a decimal point and spaces
                        // vanish, e.g. " 1,5" is stored and parsed as 1.5.
                        offsetPlaceString[i] = offsetPlaceString[i].Replace(",", ".").Replace(" ", "");
                        try
                        {
                            offsetPlaceFloat[i] = Parse(offsetPlaceString[i]);
                        }
                        catch (Exception) { }
                    }
                    try
                    {
                        // With useRelativePos the offset is taken in the block's own axes via
                        // TransformDirection, so (0,0,1) moves one unit along the block's local
                        // forward; otherwise it is added in world axes. The move runs before the
                        // rotation, so the relative offset uses the orientation the block was
                        // placed with.
                        if (useRelativePos) newBlockTransform.position += newBlockTransform.TransformDirection(offsetPlaceFloat[0], offsetPlaceFloat[1], offsetPlaceFloat[2]);
                        else newBlockTransform.position += new Vector3(offsetPlaceFloat[0], offsetPlaceFloat[1], offsetPlaceFloat[2]);
                        // The block turns about an axis through its own pivot by
                        // offsetPlaceFloat[6] degrees, given in world space. With useRelativeRot
                        // the axis is first carried into the block's frame. For example, axis
                        // (0,1,0) and angle 90 make a quarter turn about world up, or about the
                        // block's own up in relative mode.
                        if (useRelativeRot) newBlockTransform.Rotate(newBlockTransform.TransformDirection(new Vector3(offsetPlaceFloat[3], offsetPlaceFloat[4], offsetPlaceFloat[5])), offsetPlaceFloat[6], Space.World);
                        else newBlockTransform.Rotate(new Vector3(offsetPlaceFloat[3], offsetPlaceFloat[4], offsetPlaceFloat[5]), offsetPlaceFloat[6], Space.World);
                    }
                    catch (Exception) { }
                    // An undo snapshot is taken after the move so the edited pose is recorded; the
                    // nested checks skip it when no machine or undo system is known.
                    if (activeMachine != null) if (activeMachine.UndoSystem != null) activeMachine.UndoSystem.Snapshot();
                }
                if (changeColor)
                {
                    // Each channel is parsed, clamped to 0..255, then divided by 255 if still
                    // above 1, so both ranges work. For example, "128" gives about 0.502, "0.5"
                    // stays 0.5, and "300" clamps to 255 and gives 1. Exactly 1 is read as full
                    // intensity rather than 1/255, and a failed parse becomes 255, i.e. 1. The
                    // four entries are red, green, blue and alpha in Color's index order.
                    Color color = new Color();
                    for (int i = 0; i < 4; i++)
                    {
                        newColorString[i] = newColorString[i].Replace(",", ".").Replace(" ", "");
                        try
                        {
                            color[i] = Parse(newColorString[i]);
                        }
                        catch (Exception)
                        {
                            color[i] = 255;
                        }
                        if (color[i] > 255) color[i] = 255;
                        if (color[i] < 0) color[i] = 0;
                        if (color[i] > 1)//fix the number, both 0..255 and 0f..1f should work
                        {
                            color[i] /= 255;
                        }
                    }
                    // The finished colour goes to the ColorSwitch component, which
                    // CreateColorSwitchAndColorIt creates first if it is missing.
                    CreateColorSwitchAndColorIt(newBlockTransform, newBlock, color);
                }
                if (changeScale)
                {
                    // The parsed vector replaces localScale outright rather than multiplying it;
                    // an axis that fails to parse becomes 1, so the texts "2", "x", "2" give a
                    // scale of (2,1,2).
                    Vector3 scale = new Vector3();
                    for (int i = 0; i < 3; i++)
                    {
                        scaleString[i] = scaleString[i].Replace(",", ".").Replace(" ", "");
                        try
                        {
                            scale[i] = Parse(scaleString[i]);
                        }
                        catch (Exception)
                        {
                            scale[i] = 1f;
                        }
                    }
                    newBlockTransform.localScale = scale;//done when the block is placed
                    if (activeMachine != null) if (activeMachine.UndoSystem != null) activeMachine.UndoSystem.Snapshot();
                }
                if (rotateWhenPlacing)
                {
                    // The parsed amount is added to AddPiece.rotationAmount after every placement,
                    // so each following block starts rotated further; with 15, the rotation grows
                    // by 15 degrees per placed block. A failed parse adds 0 and changes nothing.
                    float rotationAmt = 0f;
                    degreesToRotateWhenPlacingString = degreesToRotateWhenPlacingString.Replace(",", ".").Replace(" ", "");
                    try
                    {
                        rotationAmt = Parse(degreesToRotateWhenPlacingString);
                    }
                    catch (Exception) { }
                    if (addPiece != null) addPiece.rotationAmount += rotationAmt;
                }
                if (forceSkinChange)
                {
                    // Reapplies the skin currently selected on this block type's prefab, looked up
                    // in PrefabMaster by the block's ID, to the new block's visuals.
                    newBlock.VisualController.UpdateVis(PrefabMaster.BlockPrefabs[newBlock.GetBlockID()].VisualController.selectedSkin);
                }
                if (pasteBSG)
                {
                    // ReferenceEquals tests for a plain null reference and ignores any == overload
                    // on BSGPaste, so only an unassigned bsgPaste counts as missing here.
                    if (!ReferenceEquals(bsgPaste, null))
                    {
                        // The pasted blocks are built onto the new block's transform. The new
                        // block itself is removed afterwards in Update, so it acts only as an
                        // anchor for the paste.
                        List<BlockBehaviour> newBlocks = bsgPaste.PasteOn(newBlockTransform);
                        // Pasted blocks join the add-on's selection only when the add-on was found
                        // at start and selectBlocksAfterPasting is on.
                        if (tgydBuildingToolsExists) if (selectBlocksAfterPasting) tgydBuildingToolsAddOn.AddBlocksToSelection(newBlocks);
                        // Removal is left to the next Update instead of happening inside this
                        // handler, which is still running for the same placement event.
                        blockToRemove = newBlockTransform;
                    }
                    else Debug.LogError("您尝试粘贴了一个" + selectedFile + "不合法的内容!");
                }
            }
            catch (Exception ex)
            {
                // newBlockTransform cannot be null here because of the early return above, so
                // reading its name for the log message does not throw.
                ModConsole.AddMessage(LogType.Exception, "发生了一些错误 " + newBlockTransform.name, ex.ToString());
                return;
            }
        }

        private MachineObjectTracker machineObjectTracker;
        internal TGYDBuildingToolsAddOn tgydBuildingToolsAddOn;
        /// <summary>
        /// Machine being built. It is set on scene load, and while lookForMachine is true Update
        /// fills it in once Machine.Active returns one.
        /// </summary>
        private Machine activeMachine = null;
        private bool lookForMachine = false;
        /// <summary>
        /// AddPiece from the current scene; ExecuteOptions returns at once while it is null, so no
        /// setting is applied and no guide plane moves.
        /// </summary>
        private AddPiece addPiece = null;
        /// <summary>
        /// Anchor block left by a paste, waiting for Update to remove it; null when nothing is
        /// pending.
        /// </summary>
        private Transform blockToRemove = null;

        /// <summary>
        /// Set by SetUpAddOns; every call into tgydBuildingToolsAddOn in this class is guarded by
        /// this flag.
        /// </summary>
        public bool tgydBuildingToolsExists = false;//I temporarily set this to public.
                                                    //it is more of a work around than anything else (In TGYDBuildingToolsAddOn)
        public bool setBSGPasteToSelection = false;

        /// <summary>
        /// The GUI pairs each text field with a static apply flag. The field only stores text, the
        /// button raises the flag, and ExecuteOptions parses and applies the value on a later
        /// Update before clearing it.
        /// </summary>
        public static string rotationAmountString = "90";
        /// <summary>
        /// When true, each R press copies AddPiece.rotationAmount into the rotation text field so
        /// it shows the current total.
        /// </summary>
        private static bool updateRotation = Configuration.GetBool("PBP2updateRot", true);
        /// <summary>
        /// Degrees turned per R press; saved under PBP2rotAmount and passed to the add-on whenever
        /// a new value is applied.
        /// </summary>
        public float rotationAmount = Configuration.GetFloat("PBP2rotAmount", 90);
        private static bool applyNewRotationAmount = false;
        public static string rotation = "0";
        private static bool applyNewRotation = false;
        private static string blockIDString = "0";
        private static bool applyNewBlockID = false;
        /// <summary>
        /// Last block type shown in the ID field; compared each ExecuteOptions call against
        /// AddPiece.BlockType to keep the field in step.
        /// </summary>
        private int blockID = 0;
        private static string gridXOffsetString;
        private static string gridYOffsetString;
        private static string gridZOffsetString;
        /// <summary>
        /// Position of each guide plane along its own fixed axis, in world units; Start loads them
        /// with defaults 0, 6 and 0.
        /// </summary>
        private float gridXOffset;
        private float gridYOffset;
        private float gridZOffset;
        private static bool applyGridOffset = false;
        /// <summary>
        /// gridShown holds the per-axis visibility toggles, gridPlanes the plane cubes and
        /// gridRenderers their renderers. Index 0 is the x plane, 1 the y plane and 2 the z plane.
        /// </summary>
        private static bool[] gridShown = new bool[3];
        private GameObject[] gridPlanes = new GameObject[3];
        private Renderer[] gridRenderers = new Renderer[3];
        /// <summary>
        /// Snapping divisor for the guide planes: coordinates are rounded to multiples of
        /// 1/gridDiv, so 4 gives quarter units, e.g. 1.3 becomes Round(5.2)/4 = 1.25.
        /// ExecuteOptions sets a zero divisor back to 1 before it is used.
        /// </summary>
        private float gridDiv = 1;
        private static string gridDivString = "1";
        private static bool applyGridDiv = false;
        /// <summary>
        /// Gravity text per axis; Physics.gravity only changes when the gravity button raises
        /// applyNewGravity.
        /// </summary>
        private static string[] gravity = { "0", "32.81", "0" };
        private static bool applyNewGravity = false;
        public static bool offsetPlace = false;
        /// <summary>
        /// Shared by two features: the placement offset in NewBlockPlaced reads all seven entries,
        /// and the place-at-offset button in ExecuteOptions reads entries 0–5 as world position and
        /// Euler angles.
        /// </summary>
        public static string[] offsetPlaceString = new string[] { "0", "0", "0", "0", "0", "0", "0" };
        private static bool changeScale = false;
        private static string[] scaleString = new string[] { "1", "1", "1" };
        /// <summary>
        /// Raised by the place-at-offset button and consumed once by the next ExecuteOptions call
        /// outside simulation.
        /// </summary>
        private static bool placeAtOffset = false;
        private static bool useRelativePos = true;
        private static bool useRelativeRot = true;
        private static bool rotateWhenPlacing = false;
        private static string degreesToRotateWhenPlacingString = "0";
        /// <summary>
        /// Position and Euler rotation text for AddPiece.PlacementOffset, applied only when the
        /// matching apply button is pressed.
        /// </summary>
        private static string[] betterOffsetPlaceString = new string[] { "0", "0", "0" };
        private static string[] betterRotationPlaceString = new string[] { "0", "0", "0" };
        private static bool applyBetterOffSet = false;
        /// <summary>
        /// True when the previous ExecuteOptions call saw a running simulation; lets the guide
        /// planes be hidden and shown once per transition instead of every frame.
        /// </summary>
        private bool wasSimulating = false;
        private static bool changeColor = false;
        private static string[] newColorString = new string[] { "255", "255", "255", "255" };
        /// <summary>
        /// Component that records per-block colours; added in Start and added again by
        /// CreateColorSwitchAndColorIt if it has gone.
        /// </summary>
        private ColorSwitch colorSwitch;
        /// <summary>
        /// timeScaleString is the text LateUpdate last parsed and timeScaleFloat its value;
        /// newTimeScaleString is the live field text.
        /// </summary>
        private float timeScaleFloat = 1;
        private static bool applyTimeScale = false;
        private string timeScaleString = "1";
        private static string newTimeScaleString = "1";
        private static bool forceSkinChange = false;
        /// <summary>
        /// While on, each placed block becomes the anchor that bsgPaste is pasted onto.
        /// </summary>
        private bool pasteBSG = false;
        /// <summary>
        /// Bare file names without the directory, filled by RefreshBSGPasteFiles.
        /// </summary>
        private string[] bsgPasteFiles;
        private Vector2 positionOfBSGPasteGUISlider = new Vector2();
        public static bool selectBlocksAfterPasting = false;
        /// <summary>
        /// Name shown in the paster window and used to reload the file on refresh.
        /// </summary>
        private string selectedFile = "";
        private BSGPaste bsgPaste = null;

        /// <summary>
        /// Each element carries a flag (true: drawn in the main window, false: in the options
        /// window), a rectangle in its current window's coordinates and a draw callback. Start and
        /// OnDestroyDoesNotWork store each element's position and flag under keys built from its
        /// array index. Inserting or reordering entries therefore makes saved layouts land on other
        /// elements.
        /// </summary>
        private PBP2GUIElements[] allPBP2GUI = new PBP2GUIElements[]
        {//Remaining customisation windows
            new PBP2GUIElements( true, new Rect( 0, 70, 200, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "安装区域偏移量" );
                GUILayout.BeginHorizontal();
                gridXOffsetString = GUILayout.TextField( gridXOffsetString );
                gridYOffsetString = GUILayout.TextField( gridYOffsetString );
                gridZOffsetString = GUILayout.TextField( gridZOffsetString );
                if( GUILayout.Button( "应用" ) ) applyGridOffset = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( true, new Rect( 200, 70, 100, 80 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "显示并应用安装区域的方向:" );
                GUILayout.BeginHorizontal();
                gridShown[ 0 ] = GUILayout.Toggle( gridShown[ 0 ], "x" );
                gridShown[ 1 ] = GUILayout.Toggle( gridShown[ 1 ], "y" );
                gridShown[ 2 ] = GUILayout.Toggle( gridShown[ 2 ], "z" );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( true, new Rect( 0, 120, 200, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "旋转度数" );
                GUILayout.BeginHorizontal();
                rotationAmountString = GUILayout.TextField( rotationAmountString );
                if( GUILayout.Button( "应用" ) ) applyNewRotationAmount = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( true, new Rect( 200, 120, 100, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "模块ID" );
                GUILayout.BeginHorizontal();
                // Text changes are detected inside the condition. The left operand is read before
                // the assignment on the right runs, so the comparison is old text against new
                // text, and any edit raises applyNewBlockID without a button press.
                if( blockIDString != ( blockIDString = GUILayout.TextField( blockIDString ) ) ) applyNewBlockID = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( true, new Rect( 0, 170, 300, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.BeginHorizontal();
                // This toggle only arms offsetPlace; the offset itself is applied inside
                // NewBlockPlaced to each block placed while it stays on.
                offsetPlace = GUILayout.Toggle( offsetPlace, "安装偏移量" );
                for (int i = 0; i < 3; i++) offsetPlaceString[ i ] = GUILayout.TextField( offsetPlaceString[ i ] );
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label( "旋转轴朝向" );
                for (int i = 3; i < 6; i++) offsetPlaceString[ i ] = GUILayout.TextField( offsetPlaceString[ i ] );
                GUILayout.Label( "角度" );
                offsetPlaceString[ 6 ] = GUILayout.TextField( offsetPlaceString[ 6 ] );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 70, 100, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "旋转量" );
                GUILayout.BeginHorizontal();
                rotation = GUILayout.TextField( rotation );
                if( GUILayout.Button( "应用" ) ) applyNewRotation = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 100, 70, 200, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "安装区域精度" );
                GUILayout.BeginHorizontal();
                gridDivString = GUILayout.TextField( gridDivString );
                if( GUILayout.Button( "应用" ) ) applyGridDiv = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 120, 200, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "修改重力" );
                GUILayout.BeginHorizontal();
                for (int i = 0; i < 3; i++) gravity[ i ] = GUILayout.TextField( gravity[ i ] );
                if( GUILayout.Button( "应用" ) ) applyNewGravity = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 200, 120, 100, 100 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                // Raises placeAtOffset; ExecuteOptions then adds one block of the current AddPiece
                // type at the world position and Euler angles in offsetPlaceString[0..5].
                if( GUILayout.Button( "以指定的\n位置/角度\n放置模块", GUILayout.Height( 50 ), GUILayout.Width( 80 ) ) ) placeAtOffset = true;
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 170, 200, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                changeColor = GUILayout.Toggle( changeColor, "颜色" );
                GUILayout.BeginHorizontal();
                for (int i = 0; i < 4; i++) newColorString[ i ] = GUILayout.TextField( newColorString[ i ] );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 200, 170, 100, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                changeScale = GUILayout.Toggle( changeScale, "比例" );
                GUILayout.BeginHorizontal();
                for (int i = 0; i < 3; i++) scaleString[ i ] = GUILayout.TextField( scaleString[ i ] );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 220, 200, 50 ), ( Rect myRect ) => {
            GUILayout.BeginArea( myRect );
                GUILayout.Label( "偏移量将相对于:" );
            GUILayout.BeginHorizontal();
            useRelativePos = GUILayout.Toggle( useRelativePos, "位置" );
            useRelativeRot = GUILayout.Toggle( useRelativeRot, "旋转量" );
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 200, 220, 100, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.Label( "时间流速" );
                GUILayout.BeginHorizontal();
                newTimeScaleString = GUILayout.TextField( newTimeScaleString );
                // Unlike the other apply buttons this is a toggle: LateUpdate applies the time
                // scale every frame while it is on, and switching it off leaves the last applied
                // scale in place.
                applyTimeScale = GUILayout.Toggle( applyTimeScale, "应用" );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 270, 130, 25 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                // Writes Application.runInBackground directly each time the element is drawn, with
                // no apply step.
                Application.runInBackground = GUILayout.Toggle( Application.runInBackground, "后台运行" );
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 295, 160, 25 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                forceSkinChange = GUILayout.Toggle( forceSkinChange, "强制使用自定义模块模型" );
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 130, 270, 170, 50 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                rotateWhenPlacing = GUILayout.Toggle( rotateWhenPlacing, "在安装模块后旋转" );
                GUILayout.BeginHorizontal();
                GUILayout.Label( "角度" );
                degreesToRotateWhenPlacingString = GUILayout.TextField( degreesToRotateWhenPlacingString );
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } ),
            new PBP2GUIElements( false, new Rect( 0, 320, 300, 85 ), ( Rect myRect ) => {
                GUILayout.BeginArea( myRect );
                GUILayout.BeginHorizontal();
                GUILayout.Label( "相对于连接点位置，将模块在安装时偏移" );
                for( int i = 0; i < 3; i++ ) betterOffsetPlaceString[ i ] = GUILayout.TextField( betterOffsetPlaceString[ i ] );
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                GUILayout.Label( "上面那个偏移的旋转量（相当于改变了安装面的朝向）" );
                for( int i = 0; i < 3; i++ ) betterRotationPlaceString[ i ] = GUILayout.TextField( betterRotationPlaceString[ i ] );
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                if( GUILayout.Button( "应用" ) ) applyBetterOffSet = true;
                // Resets the placement offset immediately; the text fields above keep their
                // values.
                if( GUILayout.Button( "恢复默认（并不会重写数值）" ) ) AddPiece.PlacementOffset.Reset();
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
            } )
        };
        /// <summary>
        /// Window visibility flags, read from Configuration here and written back by
        /// OnDestroyDoesNotWork.
        /// </summary>
        private bool displayFreeformMenu = Configuration.GetBool("PBP2displayFreeformMenu", true);
        private bool displayBSGPaster = Configuration.GetBool("PBP2displayBSGPaster",false);
        private bool displayAdvancedOptions = Configuration.GetBool("PBP2displayAdvancedOption", false);
        private bool displayOptions = false;

        /// <summary>
        /// maximized is what the buttons set; reallyMaximised follows it in Update, which then
        /// resizes the window, so size changes happen outside OnGUI.
        /// </summary>
        private bool maximized = true;
        private bool reallyMaximised = true;

        /// <summary>
        /// Space kept around the elements in the main window; loaded in Start with defaults 10 and
        /// 70 and used throughout CalculateSize.
        /// </summary>
        public float windowRectXPadding;
        public float windowRectYPadding;

        /// <summary>
        /// Each window needs its own ID for GUI.Window, so Util.GetWindowID is called once per
        /// field.
        /// </summary>
        private int windowID = Util.GetWindowID();
        private int windowID2 = Util.GetWindowID();
        private int windowID3 = Util.GetWindowID();
        private Rect windowRect = new Rect(400, 100, 200, 70);
        private Rect windowRect2 = new Rect(800, 100, 200, 40);
        /// <summary>
        /// The paster window's position comes from Configuration here; the other two windows are
        /// restored in Start.
        /// </summary>
        private Rect windowRect3 = new Rect(Configuration.GetFloat("PBP2BSGPasterx", 400), Configuration.GetFloat("PBP2BSGPastery", 300), 200, 350);
        /// <summary>
        /// Holds the index of the GUI element currently being dragged.
        /// -1 indicates no element is being dragged.
        /// </summary>
        private int currentPBP2GUI = -1;
        /// <summary>
        /// Mouse position at the previous drag step, in GUI coordinates with the origin at the
        /// top-left; each Update moves the dragged element by the difference.
        /// </summary>
        private Vector2 mousePos;
        private BlockMapper blockMapper;
        /// <summary>
        /// Set once RefreshBSGPasteFiles has filled bsgPasteFiles; guards the file list loop in
        /// BSGPasteWindow.
        /// </summary>
        bool bsgPastaDirectoryExists = false;

        public override string Name
        {
            get
            {                
                return "PBP2GO";
            }
        }
        private ImprovedGUI improvedGUI = null;
        private MultiModifier multiModifier = null;
        /// <summary>
        /// Draws the windows on each GUI pass. The options window appears only while the main
        /// window is maximized and the layout editor toggle is on.
        /// </summary>
        public void OnGUI()
        {
            if( displayFreeformMenu )
            {
                windowRect = GUI.Window( windowID, windowRect, ActiveWindow, "PBP2" );
                if( displayOptions && maximized ) windowRect2 = GUI.Window( windowID2, windowRect2, OptionsWindow, "PBP2-Ex" );
                // The element being dragged is skipped by both window callbacks and drawn here
                // instead, outside any window. Its main-window rectangle is offset by the main
                // window's screen position. This works for options elements too, because grabbing
                // one converts it to main-window coordinates.
                if( currentPBP2GUI != -1 )
                {
                    PBP2GUIElements draggedElement = allPBP2GUI[ currentPBP2GUI ];
                    Rect draggedRect = new Rect( draggedElement.myRect.x + windowRect.x, draggedElement.myRect.y + windowRect.y, draggedElement.myRect.width, draggedElement.myRect.height );
                    draggedElement.onGUI( draggedRect );
                }
            }
            if( displayBSGPaster )
            {
                windowRect3 = GUI.Window( windowID3, windowRect3, BSGPasteWindow, "BSG paster" );
            }
            if( displayAdvancedOptions )
            {
                AdvancedOptions.OnGUI();
            }
        }



        /// <summary>
        /// Per-frame driver. It finishes work deferred from the GUI and event callbacks, runs
        /// element dragging while the layout editor is open, and otherwise applies settings through
        /// ExecuteOptions.
        /// </summary>
        public void Update()
        {
            AdvancedOptions.Update();
            // The paste request from the paster window is served here; Kill was already called on
            // the previous paste when the button was pressed.
            if( tgydBuildingToolsExists && setBSGPasteToSelection )
            {
                setBSGPasteToSelection = false;
                bsgPaste = tgydBuildingToolsAddOn.GetPastaFromSelectedBlocks();
            }
            if( lookForMachine )
            {
                if( activeMachine == null )
                {
                    activeMachine = Machine.Active();
                }
            }
            // Keeps trying to cache BlockMapper.CurrentInstance; improvedGUICanEnable reports
            // whether it was still missing at the start of this frame.
            if( blockMapper == null )
            {
                improvedGUICanEnable = true;
                blockMapper = BlockMapper.CurrentInstance;
            }
            else
            {
                improvedGUICanEnable = false;
            }

            // Removes the paste anchor one frame after placement, through Machine.Active rather
            // than the cached activeMachine.
            if (blockToRemove != null)
            {
                Machine.Active().RemoveBlock(blockToRemove);
                blockToRemove = null;
            }

            // Applies a maximize or minimize change: maximizing refits the window to its elements,
            // minimizing shrinks it to 35 by 35 pixels.
            if (maximized != reallyMaximised)
            {
                reallyMaximised = maximized;
                if (reallyMaximised)
                {
                    CalculateSize();
                }
                else
                {
                    windowRect.width = 35;
                    windowRect.height = 35;
                }
            }

            // Element dragging runs only while the window is really maximized and the layout
            // editor is shown.
            if (reallyMaximised && displayOptions)
            {//drag GUI elements between the main window and the options window
                if (currentPBP2GUI == -1)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Input.mousePosition has its origin at the bottom-left and GUI rectangles
                        // at the top-left, so y is flipped against Screen.height.
                        mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                        Vector2 posInMainWindow = mousePos - windowRect.position;
                        Vector2 posInOptionsWindow = mousePos - windowRect2.position;
                        // The first element in array order whose rectangle holds the click is
                        // grabbed. Active elements are tested in main-window coordinates, inactive
                        // ones in options-window coordinates.
                        for (int i = 0; i < allPBP2GUI.Length; i++)
                        {
                            if (allPBP2GUI[i].active)
                            {
                                if (allPBP2GUI[i].myRect.Contains(posInMainWindow))
                                {
                                    currentPBP2GUI = i;
                                    break;
                                }
                            }
                            else if (allPBP2GUI[i].myRect.Contains(posInOptionsWindow))
                            {
                                currentPBP2GUI = i;
                                // Converts the element's position from options-window coordinates
                                // to main-window coordinates before it is marked active, so the
                                // drag continues from where it was grabbed. The drop step below
                                // reverses this conversion.
                                allPBP2GUI[i].myRect.position -= windowRect.position - windowRect2.position;
                                allPBP2GUI[i].active = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    int dragged = currentPBP2GUI;
                    Vector2 newMousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    allPBP2GUI[dragged].myRect.position += newMousePos - mousePos;
                    mousePos = newMousePos;

                    Rect draggedRect = allPBP2GUI[dragged].myRect;
                    // An element counts as inside the main window while its top-left corner lies
                    // no more than half its own size beyond the window edges. For example, a
                    // 200-wide element in a 300-wide window stays active for x from -100 to 400.
                    // The active flag follows this test live while the mouse moves.
                    bool outsideMainWindow = draggedRect.x < -draggedRect.width / 2 || draggedRect.x > windowRect.width + draggedRect.width / 2
                                          || draggedRect.y < -draggedRect.height / 2 || draggedRect.y > windowRect.height + draggedRect.height / 2;
                    allPBP2GUI[dragged].active = !outsideMainWindow;

                    if (Input.GetMouseButtonUp(0))
                    {
                        // Dropped outside the main window: the rectangle goes back to
                        // options-window coordinates, and if it is out of range on both axes at
                        // once it is centred in the options window.
                        if (!allPBP2GUI[dragged].active)
                        {
                            allPBP2GUI[dragged].myRect.position -= windowRect2.position - windowRect.position;
                            Rect droppedRect = allPBP2GUI[dragged].myRect;
                            if ((droppedRect.x < 0 || droppedRect.x > windowRect2.width - 10)
                                && (droppedRect.y < 20 || droppedRect.y > windowRect2.height))
                            {
                                allPBP2GUI[dragged].myRect.center = new Vector2(windowRect2.width / 2, windowRect2.height / 2);
                            }
                        }
                        else if (allPBP2GUI[dragged].myRect.y < 70)
                        {
                            // An element dropped in the main window is kept at least 70 pixels
                            // below the window's top edge.
                            allPBP2GUI[dragged].myRect.y = 70;
                        }
                        // Releasing ends the drag and refits both windows around their new element
                        // sets.
                        currentPBP2GUI = -1;
                        CalculateSize();
                    }
                }
            }
            else
            {
                // Outside layout editing, any half-finished drag is dropped and settings are
                // applied. While the editor is open, ExecuteOptions does not run, so apply
                // requests and guide planes wait until it closes.
                currentPBP2GUI = -1;
                ExecuteOptions();
            }
        }
        /// <summary>
        /// Returns the rectangle which contains both rectangle A and rectangle B
        /// </summary>
        /// <param name="A">rectangle A</param>
        /// <param name="B">rectangle B</param>
        /// <returns>returns the rectangle which contains both rectangle A and rectangle B</returns>
        public Rect addAtoB(Rect A, Rect B)
        {
            // Rect is a struct, so B is a copy and the caller's rectangle is unchanged. Each edge
            // moves outward only where A reaches further, e.g. A (0,0,10,10) and B (5,5,10,10)
            // give (0,0,15,15).
            if (A.xMin < B.xMin) B.xMin = A.xMin;
            if (A.xMax > B.xMax) B.xMax = A.xMax;
            if (A.yMin < B.yMin) B.yMin = A.yMin;
            if (A.yMax > B.yMax) B.yMax = A.yMax;
            return B;
        }
        /// <summary>
        /// Sets the size of the main and options windows so that they fit all GUI elements they hold,
        /// and keeps the windows on the screen.
        /// </summary>
        public void CalculateSize()
        {
            // The padding is added here and removed again at the end, so the window keeps
            // its on-screen edges while the element bounds are measured without the header area.
            // The options window uses a fixed 10 and 40 in place of the configurable padding.
            windowRect.xMin += windowRectXPadding;
            windowRect2.xMin += 10;
            windowRect.yMin += windowRectYPadding;
            windowRect2.yMin += 40;
            // The first element of each kind seeds its bounds, so the union never includes the
            // (0,0,0,0) starting rectangle and with it the window origin.
            Rect nextToButtons = new Rect(0, 0, 0, 0);
            Rect popoutMenu = nextToButtons;
            bool nextToButtons_First = true;
            bool popoutMenu_First = true;

            for (int i = 0; i < allPBP2GUI.Length; i++)
            {
                if (allPBP2GUI[i].active)
                {
                    if (nextToButtons_First)
                    {
                        nextToButtons_First = false;
                        nextToButtons = allPBP2GUI[i].myRect;
                    }
                    else nextToButtons = addAtoB(allPBP2GUI[i].myRect, nextToButtons);
                }
                else
                {
                    if (popoutMenu_First)
                    {
                        popoutMenu_First = false;
                        popoutMenu = allPBP2GUI[i].myRect;
                    }
                    else popoutMenu = addAtoB(allPBP2GUI[i].myRect, popoutMenu);
                }
            }
            // Shifts the union of element bounds by the padding so the windows grow by the same
            // amount the elements overhang. The loop below then moves every element by that
            // same offset, which keeps element coordinates relative to their window.
            nextToButtons.x -= windowRectXPadding;
            popoutMenu.x -= 10;
            nextToButtons.y -= windowRectYPadding;
            popoutMenu.y -= 40;
            if (!nextToButtons_First)
            {
                // When the leftmost active element already sits at x = windowRectXPadding, the
                // window keeps its position and ends up as the element span plus the padding on
                // each side. Padding 10 with elements spanning x 10..310 gives a 320-wide window.
                windowRect.xMin += nextToButtons.x;
                windowRect.width = nextToButtons.xMax;
                windowRect.yMin += nextToButtons.y;
                windowRect.height = nextToButtons.yMax;
            }
            else
            {
                // With no active elements the window shrinks back by the padding. The minimum
                // sizes below then restore at least 200x70 for the main window and 200x200 for
                // the options window.
                windowRect.xMax -= 10;
                windowRect.yMax -= 70;
            }
            if (!popoutMenu_First)
            {
                windowRect2.xMin += popoutMenu.x;
                windowRect2.width = popoutMenu.xMax;
                windowRect2.yMin += popoutMenu.y;
                windowRect2.height = popoutMenu.yMax;
            }
            else
            {
                windowRect2.xMax -= 10;
                windowRect2.yMax -= 40;
            }

            for (int i = 0; i < allPBP2GUI.Length; i++)
            {
                if (allPBP2GUI[i].active)
                {
                    allPBP2GUI[i].myRect.x -= nextToButtons.x;
                    allPBP2GUI[i].myRect.y -= nextToButtons.y;
                }
                else
                {
                    allPBP2GUI[i].myRect.x -= popoutMenu.x;
                    allPBP2GUI[i].myRect.y -= popoutMenu.y;
                }
            }

            // The minimums apply before the padding is added back. With the default paddings of 10
            // and 70 the smallest main window is 220 by 210 pixels, and the options window is at
            // least 220 by 280.
            if (windowRect.width < 200)
            {
                windowRect.width = 200;
            }
            if (windowRect.height < 70)
            {
                windowRect.height = 70;
            }
            if (windowRect2.width < 200)
            {
                windowRect2.width = 200;
            }
            if (windowRect2.height < 200)
            {
                windowRect2.height = 200;
            }
            windowRect.xMin -= windowRectXPadding;
            windowRect2.xMin -= 10;
            windowRect.width += windowRectXPadding;
            windowRect2.width += 10;
            windowRect.yMin -= windowRectYPadding;
            windowRect2.yMin -= 40;
            windowRect.height += windowRectYPadding;
            windowRect2.height += 40;
            // Only the top-left corner is checked: a window whose corner lies off screen jumps to
            // 0 on that axis. All three windows are checked, the paster included.
            if( windowRect.x < 0 || windowRect.x >= Screen.width ) windowRect.x = 0;
            if( windowRect.y < 0 || windowRect.y >= Screen.height ) windowRect.y = 0;
            if( windowRect2.x < 0 || windowRect2.x >= Screen.width ) windowRect2.x = 0;
            if( windowRect2.y < 0 || windowRect2.y >= Screen.height ) windowRect2.y = 0;
            if( windowRect3.x < 0 || windowRect3.x >= Screen.width ) windowRect3.x = 0;
            if( windowRect3.y < 0 || windowRect3.y >= Screen.height ) windowRect3.y = 0;
        }

        /// <summary>
        /// Callback for the main window. The element being dragged is skipped because OnGUI draws
        /// it separately. When the window is not really maximized, only the maximize/minimize
        /// button is laid out.
        /// </summary>
        public void ActiveWindow(int windowID)
        {
            if (reallyMaximised)
            {
                for (int i = 0; i < allPBP2GUI.Length; i++)
                {
                    if (i == currentPBP2GUI)
                    {
                        continue;
                    }
                    if (allPBP2GUI[i].active)
                    {
                        allPBP2GUI[i].onGUI(allPBP2GUI[i].myRect);
                    }
                }
                if (maximized)
                {
                    if (GUILayout.Button("最小化"))
                    {
                        maximized = false;
                    }
                }
                else
                {
                    if (GUILayout.Button("最大化"))
                    {
                        maximized = true;
                    }
                }
                // Turning this on shows the options window and lets Update start element drags.
                displayOptions = GUILayout.Toggle(displayOptions, "更改布局，添加及删除功能");
            }
            else
            {
                if (maximized)
                {
                    if (GUILayout.Button("最小化"))
                    {
                        maximized = false;
                    }
                }
                else
                {
                    if (GUILayout.Button("最大化"))
                    {
                        maximized = true;
                    }
                }
            }
            // While the layout editor is open only the top 20 pixels drag the window, so a press
            // on an element moves the element rather than the whole window.
            if (displayOptions)
                GUI.DragWindow(new Rect(0, 0, windowRect.width, 20));
            else
                GUI.DragWindow();


        }

        /// <summary>
        /// Callback for the options window: draws every inactive element except the one currently
        /// being dragged, and allows window dragging only by its 20-pixel top strip.
        /// </summary>
        public void OptionsWindow(int windowID)
        {
            for (int i = 0; i < allPBP2GUI.Length; i++)
            {
                if (i == currentPBP2GUI)
                {
                    continue;
                }
                if (!allPBP2GUI[i].active)
                {
                    allPBP2GUI[i].onGUI(allPBP2GUI[i].myRect);
                }
            }
            GUI.DragWindow(new Rect(0, 0, windowRect2.width, 20));
        }
        /// <summary>
        /// Called when the BSGPaste window is active
        /// </summary>
        /// <param name="windowID">windowID of the window</param>
        public void BSGPasteWindow(int windowID)
        {
            // Applies ModGUI.Skin before any control in this window is drawn.
            GUI.skin = ModGUI.Skin;
            pasteBSG = GUILayout.Toggle( pasteBSG, "在放置模块时插入存档" );
            GUILayout.BeginHorizontal();
            GUILayout.Label("选择存档文件: ");
            GUILayout.FlexibleSpace();
            GUILayout.Label(selectedFile);
            GUILayout.EndHorizontal();
            if (tgydBuildingToolsExists)
            {
                // Confirms the add-on's selection as the paste source. The old paste is killed
                // now, and Update builds the new one on the next frame.
                if (GUILayout.Button("确定"))
                {
                    if( !ReferenceEquals( bsgPaste, null ) ) bsgPaste.Kill();
                    selectedFile = "Custom Selection";
                    setBSGPasteToSelection = true;
                }
            }
            // Reloads the selected file from disk, but only when a paste is already loaded. A
            // failed reload leaves bsgPaste null without a message, and the file list itself is
            // not rescanned here.
            if (GUILayout.Button("刷新"))
            {
                if (!ReferenceEquals(bsgPaste, null))
                {
                    bsgPaste.Kill();
                    try
                    {
                        bsgPaste = new BSGPaste(Application.dataPath + "/SavedMachines/BSGPasta/" + selectedFile);
                    }
                    catch (Exception)
                    {
                        bsgPaste = null;
                    }
                }
            }
            if (bsgPastaDirectoryExists)
            {
                positionOfBSGPasteGUISlider = GUILayout.BeginScrollView(positionOfBSGPasteGUISlider);
                for (int i = 0; i < bsgPasteFiles.Length; i++)
                {
                    // Choosing a file kills the current paste and loads the new one. On failure
                    // the error is logged and no paste stays loaded, though selectedFile still
                    // shows the chosen name.
                    if (GUILayout.Button(bsgPasteFiles[i]))
                    {
                        if (!ReferenceEquals(bsgPaste, null)) bsgPaste.Kill();
                            selectedFile = bsgPasteFiles[i];
                        try
                        {
                            bsgPaste = new BSGPaste(Application.dataPath + "/SavedMachines/BSGPasta/" + bsgPasteFiles[i]);
                        }
                        catch (Exception ex)
                        {
                            ModConsole.AddMessage(LogType.Error, "在加载BSGPasta时发生了以下错误：", ex.ToString());
                            bsgPaste = null;
                        }
                    }
                }
                GUILayout.EndScrollView();
            }

            GUI.DragWindow();
        }

        /// <summary>
        /// Makes sure the paste directory exists, then lists its files and keeps only their names.
        /// BSGPasteWindow joins those names back onto the same directory path when loading.
        /// </summary>
        public void RefreshBSGPasteFiles()
        {
            if (!Directory.Exists(Application.dataPath + "/SavedMachines/BSGPasta"))
                Directory.CreateDirectory(Application.dataPath + "/SavedMachines/BSGPasta");
            bsgPastaDirectoryExists = true;
            bsgPasteFiles = Directory.GetFiles(Application.dataPath + "/SavedMachines/BSGPasta");
            for (int i = 0; i < bsgPasteFiles.Length; i++)
                bsgPasteFiles[i] = Path.GetFileName(bsgPasteFiles[i]);
        }

        /// <summary>
        /// Unity calls OnEnable before Start, so improvedGUI already exists when
        /// AdvancedOptions.Init receives it.
        /// </summary>
        public void Start()
        {//Create stuff and load (a lot of) configurations
            SetUpAddOns();
            AdvancedOptions.Init( improvedGUI );
            // From here on every block placement goes through NewBlockPlaced.
            Game.OnBlockPlaced += NewBlockPlaced;

            windowRectXPadding = Configuration.GetFloat("PBP2windowRectXPadding", 10);
            windowRectYPadding = Configuration.GetFloat("PBP2windowRectYPadding", 70);
            gridXOffset = Configuration.GetFloat( "PBP2gridOffsetX", 0 );
            // The text fields are filled from the loaded numbers, so the GUI starts out showing
            // the saved values.
            gridXOffsetString = gridXOffset.ToString( "G" );
            gridYOffset = Configuration.GetFloat( "PBP2gridOffsetY", 6 );
            gridYOffsetString = gridYOffset.ToString( "G" );
            gridZOffset = Configuration.GetFloat( "PBP2gridOffsetZ", 0 );
            gridZOffsetString = gridZOffset.ToString( "G" );
            rotationAmountString = rotationAmount.ToString( "G" );
            for (int i = 0; i < 3; i++)
            {
                gridShown[i] = Configuration.GetBool("PBP2gridB" + i, false);
                // Each guide plane is a unit cube, flattened to zero thickness on its own axis
                // below. It is made a trigger so it does not collide with blocks, and it persists
                // across scene loads.
                gridPlanes[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
                DontDestroyOnLoad(gridPlanes[i]);
                gridPlanes[i].layer = 12;
                gridRenderers[i] = gridPlanes[i].GetComponent<Renderer>();
                // Renderers start visible only for the axes saved as shown.
                gridRenderers[i].enabled = gridShown[i];
                gridRenderers[i].material.color = new Color(0.39f, 0, 0.12f, 0.5f);
                gridPlanes[i].GetComponent<Collider>().isTrigger = true;
            }
            // Scale 0 on a plane's own axis flattens the unit cube into a 1 by 1 square facing
            // along that axis.
            gridPlanes[0].transform.localScale = new Vector3(0, 1, 1);
            gridPlanes[1].transform.localScale = new Vector3(1, 0, 1);
            gridPlanes[2].transform.localScale = new Vector3(1, 1, 0);
            windowRect.x = Configuration.GetFloat("PBP2Wx", windowRect.x);
            windowRect.y = Configuration.GetFloat("PBP2Wy", windowRect.y);
            windowRect2.x = Configuration.GetFloat("PBP2W2x", windowRect2.x);
            windowRect2.y = Configuration.GetFloat("PBP2W2y", windowRect2.y);
            // Saved element positions and window flags override the defaults from the allPBP2GUI
            // initializer, keyed by array index.
            for (int i = 0; i < allPBP2GUI.Length; i++)
            {
                allPBP2GUI[i].myRect.x = Configuration.GetFloat("PBP2GUIx" + i, allPBP2GUI[i].myRect.x);
                allPBP2GUI[i].myRect.y = Configuration.GetFloat("PBP2GUIy" + i, allPBP2GUI[i].myRect.y);
                allPBP2GUI[i].active = Configuration.GetBool("PBP2GUIa" + i, allPBP2GUI[i].active);
            }
            // Windows are sized to the loaded layout before the first GUI pass, and the file list
            // is read once here.
            CalculateSize();
            RefreshBSGPasteFiles();
            colorSwitch = gameObject.AddComponent<ColorSwitch>();
        }

        /// <summary>
        /// The add-on is detected by finding a GameObject with that exact name. When it is found, a
        /// TGYDBuildingToolsAddOn component is added to this object and tgydBuildingToolsExists is
        /// set.
        /// </summary>
        public void SetUpAddOns()
        {
            tgydBuildingToolsExists = false;
            GameObject buildingTools = GameObject.Find("TGYD's Building Tools");
            if (buildingTools != null)
            {
                tgydBuildingToolsExists = true;
                tgydBuildingToolsAddOn = gameObject.AddComponent<TGYDBuildingToolsAddOn>();
            }
        }

        /// <summary>
        /// The null checks keep repeated enables from adding duplicate components. The menu built
        /// here toggles the three windows, and showing or hiding the main window also refits it
        /// through CalculateSize.
        /// </summary>
        public void OnEnable()
        {
            if (multiModifier == null) multiModifier = gameObject.AddComponent<MultiModifier>();

            if (improvedGUI == null)
            {
                improvedGUI = gameObject.AddComponent<ImprovedGUI>();
                improvedGUI.guiMenuList = new List<GUIMenu>()
                {
                        new GUIMenu( "选项", new GUIMenuElement[]
                            {
                                new GUIMenuElement( "显示/隐藏精确建造2mod主界面", true, ( GUIMenuElement g ) => {
                                    displayFreeformMenu = !displayFreeformMenu;
                                    CalculateSize();
                                } ),
                                new GUIMenuElement( "显示/隐藏存档插入器主界面", true, ( GUIMenuElement g ) => {
                                    displayBSGPaster = !displayBSGPaster;
                                } ),
                                new GUIMenuElement( "显示/隐藏高级选项开关器", true, ( GUIMenuElement g ) => {
                                    displayAdvancedOptions = !displayAdvancedOptions;
                                } )
                            }
                        )
                };
            }
        }
        /// <summary>
        /// Saves every setting and destroys the guide planes. Loader.OnUnload calls it before the
        /// object is destroyed.
        /// </summary>
        public void OnDestroyDoesNotWork()
        {//Save configurations
            Configuration.SetFloat("PBP2windowRectXPadding", windowRectXPadding);
            Configuration.SetFloat("PBP2windowRectYPadding", windowRectYPadding);
            Configuration.SetBool("PBP2updateRot", updateRotation);
            Configuration.SetBool("PBP2displayFreeformMenu", displayFreeformMenu);
            Configuration.SetBool("PBP2displayBSGPaster", displayBSGPaster);
            Configuration.SetBool("PBP2displayAdvancedOption", displayAdvancedOptions);
            Configuration.SetFloat("PBP2rotAmount", rotationAmount);
            Configuration.SetFloat("PBP2gridOffsetX", gridXOffset);
            Configuration.SetFloat("PBP2gridOffsetY", gridYOffset);
            Configuration.SetFloat("PBP2gridOffsetZ", gridZOffset);
            Configuration.SetFloat("PBP2BSGPasterx", windowRect3.x);
            Configuration.SetFloat("PBP2BSGPastery", windowRect3.y);
            // Grid flags are saved and the guide planes destroyed in the same loop; the null check
            // skips planes that are already gone.
            for (int i = 0; i < 3; i++)
            {
                Configuration.SetBool("PBP2gridB" + i, gridShown[i]);
                if (gridPlanes[i] != null)
                {
                    Destroy(gridPlanes[i]);
                }
            }
            Configuration.SetFloat("PBP2Wx", windowRect.x);
            Configuration.SetFloat("PBP2Wy", windowRect.y);
            Configuration.SetFloat("PBP2W2x", windowRect2.x);
            Configuration.SetFloat("PBP2W2y", windowRect2.y);
            // Uses the same per-index keys that Start reads back.
            for (int i = 0; i < allPBP2GUI.Length; i++)
            {
                Configuration.SetFloat("PBP2GUIx" + i, allPBP2GUI[i].myRect.x);
                Configuration.SetFloat("PBP2GUIy" + i, allPBP2GUI[i].myRect.y);
                Configuration.SetBool("PBP2GUIa" + i, allPBP2GUI[i].active);
            }
        }

        /// <summary>
        /// Apply all special settings for mods which are active set in the update function
        /// </summary>
        public void ExecuteOptions()
        {
            if( addPiece == null ) //if AddPiece doesn't exist, it is NOT safe to use mods involving AddPiece
            {
                return;
            }
            // Position and rotation text are parsed per axis, each failure becoming 0 with a
            // warning. The result goes to AddPiece.PlacementOffset with the angles turned into a
            // quaternion.
            if( applyBetterOffSet )
            {
                applyBetterOffSet = false;
                Vector3 posVec = new Vector3();
                Vector3 rotVec = new Vector3();
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        posVec[ i ] = Parse( betterOffsetPlaceString[ i ] );
                    }
                    catch (Exception)
                    {
                        posVec[ i ] = 0;
                        ModConsole.AddMessage( LogType.Warning, "无法转换 " + betterOffsetPlaceString[ i ] + " , 请使用" + 0 + " 来替代原先的数据！", "" );
                    }
                    try
                    {
                        rotVec[ i ] = Parse( betterRotationPlaceString[ i ] );
                    }
                    catch (Exception)
                    {
                        rotVec[ i ] = 0;
                        ModConsole.AddMessage( LogType.Warning, "无法转换 " + betterRotationPlaceString[ i ] + " , 请使用" + 0 + " 来替代原先的数据！", "" );
                    }
                }
                AddPiece.PlacementOffset.Set( posVec, Quaternion.Euler( rotVec ) );
            }
            if( applyNewGravity )
            {
                applyNewGravity = false;
                // Each axis starts from the current Physics.gravity, so an axis that fails to
                // parse keeps its present value. For example, the texts "0", "x", "0" set only x
                // and z.
                float[] originalGravity = new float[ 3 ];
                for (int i = 0; i < 3; i++)
                {
                    originalGravity[ i ] = Physics.gravity[ i ];
                    gravity[ i ] = gravity[ i ].Replace( " ", "" ).Replace( ",", "." );
                }
                //static variables, stores input for gravity.
                try
                {
                    originalGravity[ 0 ] = Parse( gravity[ 0 ] );
                }
                catch (Exception)
                {
                    ModConsole.AddMessage( LogType.Warning, "无法转换 " + gravity[ 0 ] + " , 请使用" + originalGravity[ 0 ] + " 来替代原先的数据！", "" );
                }
                try
                {
                    originalGravity[ 1 ] = Parse( gravity[ 1 ] );
                }
                catch (Exception)
                {
                    ModConsole.AddMessage( LogType.Warning, "无法转换 " + gravity[ 1 ] + " , 请使用" + originalGravity[ 1 ] + " 来替代原先的数据！", "" );
                }
                try
                {
                    originalGravity[ 2 ] = Parse( gravity[ 2 ] );
                }
                catch (Exception)
                {
                    ModConsole.AddMessage( LogType.Warning, "无法转换 " + gravity[ 2 ] + " , 请使用" + originalGravity[ 2 ] + " 来替代原先的数据！", "" );
                }
                Physics.gravity = new Vector3( originalGravity[ 0 ], originalGravity[ 1 ], originalGravity[ 2 ] );
            }
            if( StatMaster.isSimulating )
            {
                // Guide planes are hidden once when simulation starts. The wasSimulating flag keeps
                // the loop from running every frame.
                if( !wasSimulating )
                {
                    for( int i = 0; i < 3; i++ )
                    {
                        gridRenderers[ i ].enabled = false;
                    }
                    wasSimulating = true;
                }
            }
            else
            {
                // Leaving simulation turns all three renderers back on; the gridShown checks below
                // then turn off the unshown axes in the same call.
                if( wasSimulating )
                {
                    for( int i = 0; i < 3; i++ )
                    {
                        gridRenderers[ i ].enabled = true;
                    }
                }
                // Places one extra block at absolute world coordinates. It needs activeMachine and
                // records an undo snapshot afterwards.
                if( placeAtOffset )//the place block at offset option
                {
                    placeAtOffset = false;
                    float[] doThisOnNewBlock = new float[ 6 ];
                    // Only entries 0–5 are read, since the angle in entry 6 belongs to the
                    // placement offset; unparsed entries stay 0.
                    for (int i = 0; i < 6; i++)
                    {
                        offsetPlaceString[ i ] = offsetPlaceString[ i ].Replace( ",", "." ).Replace( " ", "" );
                        try
                        {
                            doThisOnNewBlock[ i ] = Parse( offsetPlaceString[ i ] );
                        }
                        catch (Exception) { }
                    }
                    if( activeMachine != null )
                    {
                        Machine.Active().AddBlock( new Vector3( doThisOnNewBlock[ 0 ], doThisOnNewBlock[ 1 ], doThisOnNewBlock[ 2 ] ),
                                               Quaternion.Euler( doThisOnNewBlock[ 3 ], doThisOnNewBlock[ 4 ], doThisOnNewBlock[ 5 ] ),
                                               addPiece.BlockType );
                        blockCount++;
                        activeMachine.UndoSystem.Snapshot();
                    }
                }
                // A failed parse resets the step to 90 with a warning; with the add-on present,
                // the new step is forwarded to it.
                if( applyNewRotationAmount )//if option to change rotation amount is applied,
                {
                    applyNewRotationAmount = false;
                    rotationAmountString = rotationAmountString.Replace( " ", "" ).Replace( ",", "." );
                    try
                    {
                        rotationAmount = Parse( rotationAmountString );
                    }
                    catch (Exception)
                    {
                        rotationAmount = 90;
                        ModConsole.AddMessage( LogType.Warning, "旋转度数的数值转换失败！将使用默认值90°作为R的旋转量", "" );
                    }
                    if( tgydBuildingToolsExists )
                    {
                        tgydBuildingToolsAddOn.SetNewRotation( rotationAmount );
                    }
                }
                // Sets AddPiece's current rotation outright; a failed parse leaves it unchanged.
                if( applyNewRotation )
                {
                    applyNewRotation = false;
                    if( addPiece == null ) //nullpointerexception preventer.
                    {
                        ModConsole.AddMessage( LogType.Error, "找不到AddPiece组件！正在撤销操作.", "" );
                    }
                    else
                    {
                        rotation = rotation.Replace( " ", "" ).Replace( ",", "." );
                        try
                        {
                            addPiece.rotationAmount = Parse( rotation );
                        }
                        catch (Exception)
                        {
                            ModConsole.AddMessage( LogType.Warning, "无法转换旋转总量为有效数值! 正在撤销操作.", "" );
                        }
                    }
                }
                // Each axis is parsed separately; a failed axis keeps its previous offset and logs
                // an error.
                if( applyGridOffset )
                {
                    applyGridOffset = false;
                    gridXOffsetString = gridXOffsetString.Replace( " ", "" ).Replace( ",", "." );
                    gridYOffsetString = gridYOffsetString.Replace( " ", "" ).Replace( ",", "." );
                    gridZOffsetString = gridZOffsetString.Replace( " ", "" ).Replace( ",", "." );
                    try
                    {
                        gridXOffset = Parse( gridXOffsetString );
                    }
                    catch (Exception)
                    {
                        ModConsole.AddMessage( LogType.Error, "尝试转换X的时候发生错误!", "" );
                    }
                    try
                    {
                        gridYOffset = Parse( gridYOffsetString );
                    }
                    catch (Exception)
                    {
                        ModConsole.AddMessage( LogType.Error, "尝试转换Y的时候发生错误!", "" );
                    }
                    try
                    {
                        gridZOffset = Parse( gridZOffsetString );
                    }
                    catch (Exception)
                    {
                        ModConsole.AddMessage( LogType.Error, "尝试转换Z的时候发生错误!", "" );
                    }
                }
                // A failed parse keeps the previous divisor; a zero divisor is handled further
                // down in this method.
                if( applyGridDiv )
                {//Apply the custom grid DIV
                    applyGridDiv = false;
                    gridDivString = gridDivString.Replace( " ", "" ).Replace( ",", "." );
                    try
                    {
                        gridDiv = Parse( gridDivString );
                    }
                    catch (Exception)
                    {
                        ModConsole.AddMessage( LogType.Warning, "无法转换安装区域精细度为有效数值! 正在撤销操作.", "" );
                    }
                }
                if( applyNewBlockID )
                {//Apply the custom BlockID
                    applyNewBlockID = false;
                    // Spaces and points are removed so that int.Parse sees only digits; an empty
                    // field is left as it is and nothing is applied.
                    blockIDString = blockIDString.Replace( " ", "" ).Replace( ".", "" );
                    if( blockIDString != "" )
                    {
                        bool validID = true;
                        try
                        {
                            blockID = int.Parse( blockIDString );
                        }
                        catch (Exception) { validID = false; }
                        if( validID )
                        {
                            // The ID is checked against PrefabMaster only when Game.AddPiece
                            // exists.
                            if( Game.AddPiece != null )
                            {
                                if( !PrefabMaster.BlockPrefabs.ContainsKey( blockID ) )
                                {
                                    validID = false;
                                }
                            }
                        }
                        if( validID )
                        {
                            // The field is rewritten from AddPiece.BlockType after setting, so it
                            // shows the type AddPiece actually holds.
                            addPiece.SetBlockType( blockID );
                            blockID = addPiece.BlockType;
                            blockIDString = blockID.ToString();
                        }
                        else
                        {
                            // A refused ID puts the current type back in the field.
                            blockID = addPiece.BlockType;
                            blockIDString = blockID.ToString();
                        }
                    }
                }
                else if( blockID != addPiece.BlockType )
                {
                    blockID = addPiece.BlockType;
                    blockIDString = blockID.ToString();
                }
                // Without the add-on, each R press adds rotationAmount − 90 to
                // AddPiece.rotationAmount, so the default 90 adds nothing and 45 subtracts 45.
                // Once the total reaches 720 it is reduced modulo 360, e.g. 720 becomes 0 and 765
                // becomes 45. With the add-on, only the text field is refreshed here.
                if( Input.GetKeyDown( "r" ) )//Rotate block by numerous times (with or without TGYD's BT installed)
                {
                    if( Game.AddPiece != null )
                    {
                        if( !tgydBuildingToolsExists )
                        {
                            Game.AddPiece.rotationAmount += rotationAmount - 90;
                            if( Game.AddPiece.rotationAmount >= 720 )
                            {
                                Game.AddPiece.rotationAmount %= 360;
                            }
                        }
                        if( updateRotation ) rotation = Game.AddPiece.rotationAmount.ToString( "G" );
                    }
                }
                if( gridDiv == 0 )
                {//Safety precaution, do not remove!
                    gridDiv = 1;
                    ModConsole.AddMessage( LogType.Warning, "请点开我!", "just wanted to tell you how bad it was of you to set\n" +
                                           "something called \"div\" to zero! Basically,\n" +
                                           "if I hadn't added this, the mod might have been\n" +
                                           "permanently broken until you modified the\n" +
                                           "configuration! Please don't do this again!" );
                }
                // The plane x = gridXOffset is cut by the mouse ray at parameter (gridXOffset −
                // origin.x) / direction.x, and the hit's y and z are snapped to the 1/gridDiv
                // grid. For example, origin x 10, direction x −2 and offset 0 give parameter 5. A
                // ray parallel to the plane hides it, and a ray starting on the plane uses its own
                // origin.
                if( gridShown[ 0 ] )
                {//block zone stuff
                    gridRenderers[ 0 ].enabled = true;
                    Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
                    if( ray.origin.x == gridXOffset )
                    {
                        gridPlanes[ 0 ].transform.position = new Vector3( gridXOffset,
                                                                          Mathf.Round( ray.origin.y * gridDiv ) / gridDiv,
                                                                          Mathf.Round( ray.origin.z * gridDiv ) / gridDiv );
                    }
                    else if( ray.direction.x != 0 )
                    {
                        Vector3 outputVect = ray.GetPoint( ( gridXOffset - ray.origin.x ) / ray.direction.x );
                        gridPlanes[ 0 ].transform.position = new Vector3( gridXOffset,
                                                                          Mathf.Round( outputVect.y * gridDiv ) / gridDiv,
                                                                          Mathf.Round( outputVect.z * gridDiv ) / gridDiv );
                    }
                    else gridRenderers[ 0 ].enabled = false;
                }
                else gridRenderers[ 0 ].enabled = false;
                // Same cut and snap as the x plane, for the plane y = gridYOffset, snapping x and
                // z.
                if( gridShown[ 1 ] )
                {// y plane
                    gridRenderers[ 1 ].enabled = true;
                    Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
                    if( ray.origin.y == gridYOffset )
                    {
                        gridPlanes[ 1 ].transform.position = new Vector3( Mathf.Round( ray.origin.x * gridDiv ) / gridDiv,
                                                                          gridYOffset,
                                                                          Mathf.Round( ray.origin.z * gridDiv ) / gridDiv );
                    }
                    else if( ray.direction.y != 0 )
                    {
                        Vector3 outputVect = ray.GetPoint( ( gridYOffset - ray.origin.y ) / ray.direction.y );
                        gridPlanes[ 1 ].transform.position = new Vector3( Mathf.Round( outputVect.x * gridDiv ) / gridDiv,
                                                                          gridYOffset,
                                                                          Mathf.Round( outputVect.z * gridDiv ) / gridDiv );
                    }
                    else gridRenderers[ 1 ].enabled = false;
                }
                else gridRenderers[ 1 ].enabled = false;
                // Same cut and snap again, for the plane z = gridZOffset, snapping x and y.
                if( gridShown[ 2 ] )
                {//z plane
                    gridRenderers[ 2 ].enabled = true;
                    Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
                    if( ray.origin.z == gridZOffset )
                    {
                        gridPlanes[ 2 ].transform.position = new Vector3( Mathf.Round( ray.origin.x * gridDiv ) / gridDiv,
                                                                          Mathf.Round( ray.origin.y * gridDiv ) / gridDiv,
                                                                          gridZOffset );
                    }
                    else if( ray.direction.z != 0 )
                    {
                        Vector3 outputVect = ray.GetPoint( ( gridZOffset - ray.origin.z ) / ray.direction.z );
                        gridPlanes[ 2 ].transform.position = new Vector3( Mathf.Round( outputVect.x * gridDiv ) / gridDiv,
                                                                          Mathf.Round( outputVect.y * gridDiv ) / gridDiv,
                                                                          gridZOffset );
                    }
                    else gridRenderers[ 2 ].enabled = false;
                }
                else gridRenderers[ 2 ].enabled = false;
                // Reached only outside simulation, so the next simulation start hides the planes
                // again.
                wasSimulating = false;
            }
        }

        /// <summary>
        /// Makes sure the ColorSwitch component and its colour dictionary exist, warning when the
        /// dictionary had to be created, then records the block's colour through AddColor.
        /// </summary>
        public void CreateColorSwitchAndColorIt(Transform newBlockTransform, BlockBehaviour newBlock, Color color)
        {//if it doesnt exist, create.
            if (colorSwitch == null) colorSwitch = gameObject.AddComponent<ColorSwitch>();
            if (ReferenceEquals(colorSwitch.colors, null)) 
            {
                colorSwitch.colors = new Dictionary<Guid, Color>();
                ModConsole.AddMessage(LogType.Warning, "无法转换为有效颜色", "");
                //it seems that sometimes it doesn't work, I need to instantiate AGAIN.
            }
            colorSwitch.AddColor(newBlockTransform, newBlock, color);
        }

        /// <summary>
        /// The time scale is set in LateUpdate, after the Update calls of this frame. The text is
        /// parsed only when it differs from the last parsed text, and an empty field gives 0. A
        /// failed parse keeps the previous value but still records the text, so the error is logged
        /// once per change rather than every frame.
        /// </summary>
        public void LateUpdate()
        {
            if (applyTimeScale)
            {
                newTimeScaleString = newTimeScaleString.Replace(",", ".").Replace(" ", "");
                if (newTimeScaleString != timeScaleString)
                {
                    if (newTimeScaleString == "")
                    {
                        timeScaleFloat = 0;
                    }
                    else
                        try
                        {
                            timeScaleFloat = Parse(newTimeScaleString);
                        }
                        catch (Exception)
                        {
                            ModConsole.AddMessage(LogType.Error, "无法转换 " + newTimeScaleString, "");
                        }
                    timeScaleString = newTimeScaleString;
                }
                Time.timeScale = timeScaleFloat;
            }
        }

        /// <summary>
        /// Parses with the invariant culture and only a decimal point allowed, so "1.5" works on
        /// any locale but a sign or exponent is rejected. The fallback strips the first character
        /// and parses the rest, negated unless that character was a plus, so "-2.5" yields -2.5 and
        /// "+3" yields 3. Input that fails both attempts throws, and every caller catches that and
        /// keeps its own default.
        /// </summary>
        public static float Parse(string value)
        {
            try
            {
                return float.Parse(value, System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                // Substring(1) on an empty string throws, so "" always throws out of this method.
                float magnitude = float.Parse(value.Substring(1), System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.NumberFormatInfo.InvariantInfo);
                return value[0] == '+' ? magnitude : -magnitude;
            }
        }
    }
}
