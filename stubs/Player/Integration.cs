// Stand-in for the "Integration" scene file and its prefabs: the objects, references and listeners
// that the scene would hold, built in code. Art is blank placeholders.
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    static partial class Scenes
    {
        static readonly string[] Additions = { "Vase", "Lantern", "Bench" };

        static Material Named(string name, Color color)
        {
            var m = new Material(Shader.Find("Standard")) { name = name };
            m.color = color;
            return m;
        }

        /// <summary>
        /// Unity's Resources has no Register method and loads assets kept under Resources folders
        /// of the project; here each path the code loads is filled in beforehand with an object
        /// made in code, such as flat-coloured materials, a blank sky texture and empty sprites.
        /// </summary>
        static void RegisterIntegrationResources()
        {
            Resources.Register("Materials/Highlight", Named("Highlight", new Color(1, 0.8f, 0.2f, 0.5f)));
            Resources.Register("Materials/Stainless", Named("Stainless", new Color(0.8f, 0.8f, 0.82f)));
            Resources.Register("Materials/Gold", Named("Gold", new Color(0.9f, 0.75f, 0.3f)));
            Resources.Register("Materials/Copper", Named("Copper", new Color(0.72f, 0.45f, 0.2f)));
            Resources.Register("Materials/Silver", Named("Silver", new Color(0.75f, 0.75f, 0.75f)));
            Resources.Register("Textures/sky", Blank(16, 16, new Color(0.6f, 0.75f, 0.95f)));
            Resources.Register("Sprites/見積", new Sprite { name = "見積" });
            Resources.Register("Sprites/隠す", new Sprite { name = "隠す" });

            Resources.Register("Prefab/EstimateItem", Engine.Prefab("EstimateItem", go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                go.AddComponent<Animator>();
                go.AddComponent<EstimateItem>();
                foreach (var name in new[] { "Caption", "VolumeValue", "SubtotalValue", "MaterialName" }) Label(name, go.transform);
                Obj("MaterialThumbnail", go.transform, typeof(RawImage));
                Obj("GroupThumbnail", go.transform, typeof(RawImage));
                Label("Description", go.transform);
                Obj("Visible", go.transform, typeof(Toggle)).GetComponent<Toggle>().isOn = true;
            }));
            Resources.Register("Prefab/EstimateGroup", Engine.Prefab("EstimateGroup", go =>
            {
                var group = go.AddComponent<EstimateGroup>();
                Label("Caption", go.transform);
                Obj("Container", go.transform);
                var visible = Obj("Visible", go.transform, typeof(Toggle)).GetComponent<Toggle>();
                visible.isOn = true;
                // In Unity this Toggle listener would be kept in the prefab; here it is added in
                // code by the method's name.
                visible.onValueChanged.AddPersistentListener(group, "UpdateVisibility");
            }));
            Resources.Register("Prefab/ThumbnailButton", Engine.Prefab("ThumbnailButton", go =>
            {
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                Obj("Image", go.transform, typeof(RawImage));
                Obj("Mark", go.transform, typeof(Image));
                Label("Name", go.transform);
            }));
            foreach (var name in Additions)
                Resources.Register("Prefab/" + name, Engine.Prefab(name, go =>
                {
                    go.tag = "Additional";
                    go.AddComponent<MeshFilter>().sharedMesh = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshFilter>().sharedMesh;
                    go.AddComponent<MeshRenderer>().sharedMaterial = Named(name, Color.white);
                    go.AddComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
                    go.transform.localScale = new Vector3(0.2f, 0.4f, 0.2f);
                }));
        }

        static Transform ScrollContainer(Transform panel)
        {
            var view = Obj("Scroll View", panel).transform;
            return Obj("Container", Obj("Viewport", view).transform).transform;
        }

        static GameObject PanelCamera(string name, bool active)
        {
            var go = Obj(name, null, typeof(Camera));
            go.SetActive(active);
            return go;
        }

        static void BuildIntegration()
        {
            // A new Unity scene comes with a built-in procedural skybox material called
            // Default-Skybox; here a material of that name is made and set by hand.
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
            Obj("EventSystem", null, typeof(EventSystem));
            Obj("URLReceiver", null, typeof(URLReceiver));

            var sun = new GameObject("Sun");
            sun.AddComponent<Light>();
            sun.AddComponent<SunLight>();
            sun.transform.rotation = Quaternion.Euler(50, -30, 0);

            var ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
            ground.name = "Ground";
            ground.transform.localScale = new Vector3(20, 0.01f, 20);
            ground.transform.position = new Vector3(0, -0.005f, 0);

            // The camera rig: pan -> tilt -> camera; the gestures sit on the camera.
            var pan = new GameObject("CameraPan");
            var tilt = new GameObject("CameraTilt");
            tilt.transform.SetParent(pan.transform, false);
            tilt.transform.localRotation = Quaternion.Euler(10, 0, 0);
            var mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
            mainCamera.transform.SetParent(tilt.transform, false);
            mainCamera.AddComponent<Camera>();
            var press = mainCamera.AddComponent<PressGesture>();
            var release = mainCamera.AddComponent<ReleaseGesture>();
            var camera = mainCamera.AddComponent<CameraController>();
            camera.TwoFingerMoveGesture = mainCamera.AddComponent<ScreenTransformGesture>();
            camera.ManipulationGesture = mainCamera.AddComponent<ScreenTransformGesture>();
            camera.pan = pan;
            camera.tilt = tilt;

            // The panels sit under their cameras.
            var materialCamera = PanelCamera("MaterialCamera", false);
            var backgroundCamera = PanelCamera("BackgroundCamera", false);
            var additionCamera = PanelCamera("AdditionCamera", false);
            var estimateCamera = PanelCamera("EstimateCamera", true);
            estimateCamera.GetComponent<Camera>().rect = new Rect(1, 0, 0, 1);

            var estimatesObject = Obj("Estimates", estimateCamera.transform);
            var estimates = estimatesObject.AddComponent<Estimates>();
            var totalPanel = Obj("TotalPanel", Obj("MainPanel", estimatesObject.transform).transform).transform;
            Label("TotalLabel", totalPanel);
            Label("TotalValue", totalPanel);
            estimates.estimateList = Obj("EstimateList", estimatesObject.transform);
            Obj("EstimateContent", estimates.estimateList.transform);
            estimates.additionCamera = additionCamera;
            estimates.pressGesture = press;
            estimates.releaseGesture = release;
            Button("PriceButton", estimatesObject.transform, estimates, "UpdatePriceVisibility");

            var pictureCanvasObject = Obj("PictureCanvas", null, typeof(Canvas), typeof(CanvasScaler));
            var pictureCanvas = pictureCanvasObject.AddComponent<PictureCanvas>();
            pictureCanvas.pictureRenderPanel = Obj("PictureRenderPanel", pictureCanvasObject.transform, typeof(RawImage));
            pictureCanvasObject.SetActive(false);

            var materialPanel = Obj("MaterialSetting", materialCamera.transform);
            ScrollContainer(materialPanel.transform);
            var materialSetting = materialPanel.AddComponent<MaterialSetting>();
            materialSetting.estimates = estimatesObject;

            var backgroundPanel = Obj("BackgroundSetting", backgroundCamera.transform);
            ScrollContainer(backgroundPanel.transform);
            var backgroundSetting = backgroundPanel.AddComponent<BackgroundSetting>();
            backgroundSetting.ground = ground;
            backgroundSetting.sunLight = sun;
            backgroundSetting.pictureCanvas = pictureCanvasObject;
            backgroundSetting.grayCubemap = new Cubemap(4, TextureFormat.RGB24, false) { name = "Gray" };
            backgroundSetting.reflectionFor2D = new Cubemap(4, TextureFormat.RGB24, false) { name = "ReflectionFor2D" };
            Set(backgroundSetting, "imagePicker", backgroundPanel.AddComponent<Kakera.Unimgpicker>());

            var additionPanel = Obj("AdditionSetting", additionCamera.transform);
            var additionContainer = ScrollContainer(additionPanel.transform);
            foreach (var name in Additions)
                Label("Label", Obj(name, additionContainer, typeof(Toggle)).transform, name);
            var addition = additionPanel.AddComponent<AdditionSetting>();
            addition.eraseButton = Button("EraseButton", additionPanel.transform, addition, "EraseButtonClick");
            addition.eraseButton.SetActive(false);
            addition.pressGesture = press;
            addition.releaseGesture = release;

            // The screen's controls, on three canvases that the screenshot hides.
            var controller = Obj("Controller", null, typeof(Canvas)).transform;
            var controller2 = Obj("Controller2", null, typeof(Canvas)).transform;
            var controller3 = Obj("Controller3", null, typeof(Canvas)).transform;
            var tombstoneName = Label("TombstoneName", controller);

            var confirm = Obj("ConfirmExit", controller2);
            var panelButtons = new[] { "MaterialButton", "BackgroundButton", "AdditionButton" };
            var controls = new System.Collections.Generic.List<ControlButtons>();
            for (int i = 0; i < panelButtons.Length; i++)
                controls.Add(ControlButton(panelButtons[i], controller, "showPanel", i));
            controls.Add(ControlButton("ShadowButton", controller, "changeQuality"));
            var cutBox = ControlButton("CutBoxButton", controller, "changeCutBox");
            controls.Add(cutBox);
            controls.Add(ControlButton("ExitButton", controller, "confirmExitScene"));
            controls.Add(ControlButton("Yes", confirm.transform, "applyExitScene"));
            controls.Add(ControlButton("No", confirm.transform, "cancelExitScene"));
            confirm.SetActive(false);

            var screenshot = Obj("Screenshot", controller3).AddComponent<Screenshot>();
            Button("ScreenshotButton", controller3, screenshot, "takeAScreenshot");
            screenshot.screenshotDialog = Obj("ScreenshotDialog", controller3);
            Button("ScreenshotOk", screenshot.screenshotDialog.transform, screenshot, "completeScreenshot");
            screenshot.screenshotDialog.SetActive(false);

            var webCamObject = Obj("WebCamCanvas", null, typeof(Canvas));
            var webCam = webCamObject.AddComponent<WebCamCanvas>();
            webCam.groundBase = ground;
            webCam.videoRenderPanel = Obj("VideoRenderPanel", webCamObject.transform, typeof(RawImage));
            webCam.changeCameraButton = Button("ChangeCameraButton", controller3, webCam, "changeCameraDevice");
            webCam.changeCameraButton.SetActive(false);
            Button("WebCamButton", controller3, webCam, "superimposeStartStop");
            webCamObject.SetActive(false);

            var animator = Button("EstimateButton", controller, null, null).AddComponent<OpenCloseAnimator>();
            animator.GetComponent<Button>().onClick.AddPersistentListener(animator, "buttonClick");
            animator.left1GameObject = mainCamera;
            animator.left2GameObject = materialCamera;
            animator.left3GameObject = backgroundCamera;
            animator.left4GameObject = additionCamera;
            animator.rightGameObject = estimateCamera;

            // Made last: its Awake loads the design into the objects above.
            var tombstoneObject = new GameObject("Tombstone");
            tombstoneObject.AddComponent<MaterialInfo>();
            var tombstone = tombstoneObject.AddComponent<Tombstone>();
            tombstone.baseMaterial = Named("Base", Color.white);
            tombstone.materialSetting = materialPanel;
            tombstone.estimates = estimatesObject;
            tombstone.tombstoneName = tombstoneName.gameObject;
            camera.tombstone = tombstoneObject;
            materialSetting.tombstone = tombstoneObject;
            foreach (var c in controls)
            {
                c.mainCamera = mainCamera;
                c.estimateCamera = estimateCamera;
                c.materialCamera = materialCamera;
                c.backgroundCamera = backgroundCamera;
                c.additionCamera = additionCamera;
                c.confirmDialog = confirm;
                c.sunLight = sun;
            }
            cutBox.tombstone = tombstoneObject;
            cutBox.cutBoxButton = cutBox.gameObject;
        }

        static ControlButtons ControlButton(string name, Transform parent, string method, object arg = null)
        {
            // Unity would keep these onClick listeners in the scene file; here each one is added
            // in code by method name, with the optional argument passed along.
            var go = Button(name, parent, null, null);
            var control = go.AddComponent<ControlButtons>();
            go.GetComponent<Button>().onClick.AddPersistentListener(control, method, arg);
            return control;
        }
    }
}
