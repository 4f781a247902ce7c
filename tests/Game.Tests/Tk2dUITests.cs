/*
 * Tests drive the tk2d UI components through simulated mouse, wheel and keyboard input in a scene.
 * Most tests build an orthographic UI camera, a UI manager and a 2x2 collider button at the origin
 * with Button(). Each Mouse call sets the pointer and button state and then runs exactly one
 * frame, so the manager sees one input step per call. Assertions follow the components' visible
 * effects: which state objects are active, transforms and scroll percents, sent messages, events
 * and played sounds.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class Tk2dUITests : SceneTest
    {
        // A UI camera looking at a 2x2 button at the origin, and the UI manager.
        static tk2dUIItem Button()
        {
            // The camera sits ten units back on the z axis looking at the origin, and is
            // orthographic. The screen centre (960, 540) therefore hits the origin, and at 108
            // pixels a unit the 2x2 button covers about pixels 852 to 1068 across and 432 to 648
            // up.
            var cam = MainCamera();
            cam.transform.position = new Vector3(0, 0, -10);
            cam.GetComponent<Camera>().orthographic = true;
            // tk2dUICamera marks this camera for the UI manager's hit tests; without it the button
            // is never hit.
            cam.AddComponent<tk2dUICamera>();
            new GameObject("UI").AddComponent<tk2dUIManager>();
            return Place<tk2dUIItem>("Button", i => i.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1));
        }

        static void Mouse(Vector2 at, bool down)
        {
            // Only the mouse position and the left button are set. Because each call advances one
            // frame, a loop of Mouse calls becomes a multi-frame drag.
            Input.mousePosition = at;
            if (down) Input.PressKey(KeyCode.Mouse0); else Input.ReleaseKey(KeyCode.Mouse0);
            UnityEngine.StandIn.Engine.RunFrames(1);
        }

        [Fact]
        public void Item_PressAndReleaseOverItClicks()
        {
            var button = Button();
            string log = "";
            button.OnDown += () => log += "down ";
            button.OnUp += () => log += "up ";
            button.OnClick += () => log += "click ";
            // One frame runs before any input, so the scene's components are running before the
            // first press.
            UnityEngine.StandIn.Engine.RunFrames(1);

            // The press lands inside the collider, so only OnDown fires; OnUp and OnClick wait for
            // the release.
            Mouse(new Vector2(960, 540), true);
            Assert.Equal("down ", log);
            Mouse(new Vector2(960, 540), false);
            Assert.Equal("down up click ", log);
        }

        [Fact]
        public void Item_DraggedOffBeforeReleaseDoesNotClick()
        {
            var button = Button();
            string log = "";
            button.OnUp += () => log += "up ";
            button.OnClick += () => log += "click ";
            UnityEngine.StandIn.Engine.RunFrames(1);

            Mouse(new Vector2(960, 540), true);
            // The pointer moves off the button to (10, 10) with the button still held. This
            // reports "up" at once, and the later release away from the item adds no click.
            Mouse(new Vector2(10, 10), true);
            Assert.Equal("up ", log);
            Mouse(new Vector2(10, 10), false);
            Assert.Equal("up ", log);
        }

        class Listener : MonoBehaviour
        {
            public int Toggles;
            /// <summary>
            /// No code calls this method directly. It runs when the toggle sends the message named
            /// by ToggleMessageName to the item's MessageTarget, with the toggle as its argument.
            /// </summary>
            void OnToggle(tk2dUIToggleButton b) => Toggles++;
        }

        [Fact]
        public void ToggleButton_ClickSwitchesItsStateObjectsAndTellsTheTarget()
        {
            var item = Button();
            var on = new GameObject("On");
            var off = new GameObject("Off");
            var listener = new GameObject("Target").AddComponent<Listener>();
            item.MessageTarget = listener.gameObject;
            // The toggle reuses the shared button's uiItem, so a click on the 2x2 collider flips
            // it. After the first frame it starts on, showing On and hiding Off.
            var toggle = Place<tk2dUIToggleButton>("Toggle", t => { t.uiItem = item; t.OnStateObject = on; t.OffStateObject = off; t.ToggleMessageName = "OnToggle"; });
            UnityEngine.StandIn.Engine.RunFrames(1);
            Assert.True(on.activeSelf);
            Assert.False(off.activeSelf);

            Mouse(new Vector2(960, 540), true);
            // A full press and release over the item flips the state once: Off becomes visible, On
            // is hidden, and the listener counts exactly one message.
            Mouse(new Vector2(960, 540), false);
            Assert.False(toggle.IsOn);
            Assert.True(off.activeSelf);
            Assert.False(on.activeSelf);
            Assert.Equal(1, listener.Toggles);
        }

        [Fact]
        public void ProgressBar_ScalesItsFillAndReportsCompletionOnce()
        {
            var fill = new GameObject("Fill").transform;
            var bar = Place<tk2dUIProgressBar>("Bar", b => b.FillTransform = fill);
            int completed = 0;
            bar.Completed += () => completed++;
            // A Value of 0.25 scales the fill's local x to 0.25, so the fill length is the value
            // itself.
            bar.Value = 0.25f;
            Assert.Equal(0.25f, fill.localScale.x);
            // Setting 2 and then 1 leaves the fill at 1 and the count at 1, so staying at or
            // beyond full doesn't report again. Dropping to 0.5 re-arms it, and the next 1 makes
            // the count 2.
            bar.Value = 2f;
            bar.Value = 1f;
            Assert.Equal(1f, fill.localScale.x);
            Assert.Equal(1, completed);
            bar.Value = 0.5f;
            bar.Value = 1f;
            Assert.Equal(2, completed);
        }

        [Fact]
        public void TweenItem_ShrinksWhilePressedAndComesBackOnRelease()
        {
            var item = Button();
            var tween = Place<tk2dUITweenItem>("Tween", t => t.uiItem = item);
            UnityEngine.StandIn.Engine.RunFrames(1);

            // While the button is held for 0.2 seconds, the tween reaches a 0.9 scale on all three
            // axes. After release it returns to one in the same time.
            Mouse(new Vector2(960, 540), true);
            UnityEngine.StandIn.Engine.RunSeconds(0.2f);
            Assert.Equal(new Vector3(0.9f, 0.9f, 0.9f), tween.transform.localScale);
            Mouse(new Vector2(960, 540), false);
            UnityEngine.StandIn.Engine.RunSeconds(0.2f);
            Assert.Equal(Vector3.one, tween.transform.localScale);
        }

        [Fact]
        public void UpDownHoverButton_ShowsTheObjectOfEachState()
        {
            var item = Button();
            // HoverEnabled lets the item report the pointer passing over it without a press; the
            // hover object depends on this.
            item.HoverEnabled = true;
            GameObject idle = new GameObject("Idle"), hover = new GameObject("Hover"), down = new GameObject("Down");
            var button = Place<tk2dUIUpDownHoverButton>("States", b => { b.uiItem = item; b.BaseStateObject = idle; b.UpObject = hover; b.DownObject = down; });
            string Shown() => (idle.activeSelf ? "idle " : "") + (hover.activeSelf ? "hover " : "") + (down.activeSelf ? "down" : "");
            // The pointer starts well outside the button with nothing pressed, so only the base
            // state object is shown.
            Mouse(new Vector2(10, 10), false);
            Assert.Equal("idle ", Shown());

            // Moving over the button without pressing shows the hover (Up) object alone.
            Mouse(new Vector2(960, 540), false);
            Assert.Equal("hover ", Shown());
            Mouse(new Vector2(960, 540), true);
            // While the button is held, hovering is off.
            Assert.Equal("down", Shown());
            Mouse(new Vector2(960, 540), false);
            Assert.Equal("hover ", Shown());
            Mouse(new Vector2(10, 10), false);
            Assert.Equal("idle ", Shown());
        }

        class ClickTarget : MonoBehaviour
        {
            public int Clicks;
            /// <summary>
            /// This method is reached by name through the button's message to targetObject. The
            /// name comes from ExtraSpriteName, set to "OnButton".
            /// </summary>
            void OnButton() => Clicks++;
        }

        [Fact]
        public void LegacyButton_SwapsSpritesAndSendsItsMessageOnClick()
        {
            var cam = MainCamera();
            cam.transform.position = new Vector3(0, 0, -10);
            cam.GetComponent<Camera>().orthographic = true;
            // Each sprite is a 32-pixel square from a 64x32 texture at 32 pixels per unit, so it
            // spans one unit. It is anchored at its centre (16, 16), so the sprite's collider
            // covers the origin, where the screen centre lands.
            var atlas = SpriteCollectionBuilder.CreateFromTexture(new Texture2D(64, 32), tk2dSpriteCollectionSize.PixelsPerMeter(32),
                new[] { "button_up", "button_down" }, new[] { new Rect(0, 0, 32, 32), new Rect(32, 0, 32, 32) },
                new[] { new Vector2(16, 16), new Vector2(16, 16) });
            var target = new GameObject("Target").AddComponent<ClickTarget>();
            var sprite = Place<tk2dSprite>("Button", s => s.Collection = atlas);
            var button = sprite.gameObject.AddComponent<tk2dButton>();
            button.targetObject = target.gameObject;
            button.ExtraSpriteName = "OnButton";
            int pressed = 0;
            // Pressed fires once while the button is held. After the five held frames the sprite
            // has switched to button_down.
            button.Pressed += b => pressed++;
            UnityEngine.StandIn.Engine.RunFrames(1);

            Mouse(new Vector2(960, 540), true);
            UnityEngine.StandIn.Engine.RunFrames(5);
            Assert.Equal(1, pressed);
            Assert.Equal("button_down", sprite.CurrentSprite.name);
            Mouse(new Vector2(960, 540), false);
            // After release, half a second passes before the checks. By then the target has had
            // one OnButton message, the sprite is back to button_up and its scale is one again.
            UnityEngine.StandIn.Engine.RunSeconds(0.5f);
            Assert.Equal(1, target.Clicks);
            Assert.Equal("button_up", sprite.CurrentSprite.name);
            Assert.Equal(Vector3.one, sprite.transform.localScale);
        }

        [Fact]
        public void Mask_BuildsItsQuadAndColliderAndReshapes()
        {
            // With a lower-left anchor, the 2x1 mask's quad runs from (0,0) to (2,1) at z -1.
            // Vertex 0 is that lower-left corner and vertex 3 the upper-right, and the box
            // collider is centred on the quad at (1, 0.5, -1).
            var mask = Place<tk2dUIMask>("Mask", m => { m.AnchorPoint = tk2dBaseSprite.Anchor.LowerLeft; m.MaskSize = new Vector2(2, 1); });
            var mesh = mask.GetComponent<MeshFilter>().mesh;
            Assert.Equal(new[] { new Vector3(0, 0, -1), new Vector3(2, 1, -1) }, new[] { mesh.vertices[0], mesh.vertices[3] });
            var box = mask.GetComponent<BoxCollider>();
            Assert.Equal(new Vector3(1, 0.5f, -1), box.center);

            // Grown by one unit to the right, as a layout does.
            mask.ReshapeBounds(Vector3.zero, new Vector3(1, 0, 0));
            // The max corner moved from (2,1) to (3,1) with the min unchanged, so the width grows
            // to 3 and vertex 3 follows it.
            Assert.Equal(new Vector2(3, 1), mask.MaskSize);
            Assert.Equal(new Vector3(3, 1, -1), mesh.vertices[3]);
        }

        [Fact]
        public void Layout_StretchesAChildSnappedToAllEdges()
        {
            var layout = Place<tk2dUILayout>("Panel");
            var mask = Place<tk2dUIMask>("Mask", m => { m.AnchorPoint = tk2dBaseSprite.Anchor.UpperLeft; m.MaskSize = Vector2.one; }, layout.transform);
            // The item snaps to all four edges, so it takes the layout's whole box and not just
            // its size.
            layout.Items.Add(new tk2dUILayoutItem { gameObj = mask.gameObject, UIMask = mask, snapLeft = true, snapRight = true, snapTop = true, snapBottom = true });

            // The panel's 1x1 box (from its top left) set to 2 wide and 3 high.
            layout.SetBounds(new Vector3(0, -3, 0), new Vector3(2, 0, 0));
            // Bounds from (0,-3) to (2,0) give a 2x3 box, and the snapped mask takes exactly that
            // size. GetMinBounds reports the new lower corner.
            Assert.Equal(new Vector2(2, 3), mask.MaskSize);
            Assert.Equal(new Vector3(0, -3, 0), layout.GetMinBounds());
        }

        [Fact]
        public void ContainerSizer_SharesItsLengthAmongFixedAndProportionalItems()
        {
            // The row is 10 wide and 2 high, from MinOffset (0,-2) to MaxOffset (10,0). Padding 1
            // on each side and spacing 1 between items leave 10 - 2 - 1 = 7 units for the items
            // along the row.
            var row = Place<tk2dUILayoutContainerSizer>("Row", r => { r.Horizontal = true; r.Padding = Vector2.one; r.Spacing = 1; r.MaxOffset = new Vector3(10, 0, 0); r.MinOffset = new Vector3(0, -2, 0); });
            var icon = Place<tk2dUILayout>("Icon", null, row.transform);
            var label = Place<tk2dUILayout>("Label", null, row.transform);
            // The fixed-size icon keeps its own 1-unit width. The label has sizeProportion 1 and
            // is the only proportional item, so it takes the whole of what remains.
            row.Items.Add(new tk2dUILayoutItem { gameObj = icon.gameObject, layout = icon, fixedSize = true });
            row.Items.Add(new tk2dUILayoutItem { gameObj = label.gameObject, layout = label, sizeProportion = 1 });
            bool changed = false;
            row.OnChangeContent += () => changed = true;

            row.Refresh();
            // 10 wide less 1 padding each side and 1 spacing: the 1-wide icon, then the label takes the other 6.
            Assert.Equal(new Vector3(1, -1, 0), icon.GetMinBounds());
            // The label starts after padding 1, the icon's width 1 and spacing 1, at x 3. It ends
            // at x 9, one padding unit before the row's 10-unit edge, which makes it 6 wide.
            Assert.Equal(new Vector3(3, -1, 0), label.GetMinBounds());
            Assert.Equal(new Vector3(9, 0, 0), label.GetMaxBounds());
            Assert.Equal(new Vector2(10, 2), row.GetInnerSize());
            // Refresh raised OnChangeContent, so listeners learn that the children's bounds were
            // reset.
            Assert.True(changed);
        }

        [Fact]
        public void ContainerSizer_FillPercentagesTakeShareOfWhatIsStillUnclaimedTopDown()
        {
            // This column is not Horizontal, so it stacks items downward along its 10-unit height,
            // from y 0 to y -10, and is 2 wide.
            var column = Place<tk2dUILayoutContainerSizer>("Column", c => { c.MinOffset = new Vector3(0, -10, 0); c.MaxOffset = new Vector3(2, 0, 0); });
            var top = Place<tk2dUILayout>("Top", null, column.transform);
            var next = Place<tk2dUILayout>("Next", null, column.transform);
            // Each fillPercentage applies to the length still unclaimed when that item is reached,
            // not to the container's full length.
            column.Items.Add(new tk2dUILayoutItem { gameObj = top.gameObject, layout = top, fillPercentage = 50 });
            column.Items.Add(new tk2dUILayoutItem { gameObj = next.gameObject, layout = next, fillPercentage = 50 });

            column.Refresh();
            // Half of 10, then half of the half left.
            Assert.Equal(new Vector3(0, -5, 0), top.GetMinBounds());
            Assert.Equal(new Vector3(0, -7.5f, 0), next.GetMinBounds());
            Assert.Equal(new Vector3(1, -5, 0), next.GetMaxBounds());
            // The inner height is what the items used, 5 + 2.5 = 7.5, not the column's full 10,
            // because the last 2.5 units were never claimed.
            Assert.Equal(new Vector2(2, 7.5f), column.GetInnerSize());
        }

        [Fact]
        public void ContainerSizer_KeepsTheCrossExtentOfAnOffsetChildInAScaledContainer()
        {
            // The row is scaled by 2 in x and y. Its offsets are in local units, so its world
            // height runs from 0 down to -8.
            var row = Place<tk2dUILayoutContainerSizer>("Row", r => { r.Horizontal = true; r.transform.localScale = new Vector3(2, 2, 1); r.MaxOffset = new Vector3(10, 0, 0); r.MinOffset = new Vector3(0, -4, 0); });
            // The icon is placed one local unit below the row's top, before Refresh.
            var icon = Place<tk2dUILayout>("Icon", i => i.transform.localPosition = new Vector3(0, -1, 0), row.transform);
            row.Items.Add(new tk2dUILayoutItem { gameObj = icon.gameObject, layout = icon, fixedSize = true });

            row.Refresh();
            // The icon spans -2..-1 of the row's height, -4..-2 in the world at scale 2.
            Assert.Equal(new Vector3(0, -4, 0), icon.GetMinBounds());
            Assert.Equal(new Vector3(2, -2, 0), icon.GetMaxBounds());
        }
    

        /// <summary>
        /// The background's collider is widened to 20x20, so every pointer position the drag visits
        /// stays on the area's touch item.
        /// </summary>
        [Fact]
        public void ScrollableArea_DragMovesTheContentAndReleaseSpringsItBackInsideTheBounds()
        {
            var background = Button();
            background.GetComponent<BoxCollider>().size = new Vector3(20, 20, 1);
            var content = new GameObject("Content");
            var area = Place<tk2dUIScrollableArea>("Area", a =>
            {
                a.TouchItem = background;
                a.ContentObject = content;
                // With 4 units visible out of 10 of content, the content can scroll 6 units. A
                // scroll percent therefore maps to percent × 6 of content movement.
                a.VisibleAreaLength = 4;
                a.ContentLength = 10;
            });
            UnityEngine.StandIn.Engine.RunFrames(1);

            Mouse(new Vector2(960, 540), true);
            // The loop runs five frames of 54 pixels each, half a unit each. The total of 216
            // pixels is 2 units, so the content moves up 2 and the scroll percent becomes 2 / 6.
            for (int y = 540; y <= 756; y += 54) Mouse(new Vector2(960, y), true); // 2 units up
            Assert.Equal(2f, content.transform.localPosition.y, 2);
            Assert.Equal(2f / 6f, area.ScrollPercent, 2);

            // The pointer then goes down 540 pixels, which is 5 units. That takes the content from
            // 2 to about -3, below its top rest position of 0.
            for (int y = 756; y >= 216; y -= 54) Mouse(new Vector2(960, y), true); // past the top edge
            Assert.True(content.transform.localPosition.y < 0);
            Mouse(new Vector2(960, 216), false);
            // After release, 120 frames let the content spring back. It settles exactly at 0, with
            // the scroll percent at 0.
            UnityEngine.StandIn.Engine.RunFrames(120);
            Assert.Equal(0f, content.transform.localPosition.y);
            Assert.Equal(0f, area.ScrollPercent);
        }


        [Fact]
        public void ScrollableArea_ADragStartedOnARowLetsTheRowGoWithoutAClick()
        {
            var background = Button();
            background.GetComponent<BoxCollider>().size = new Vector3(20, 20, 1);
            // The row has its own collider in front of the background. ForceActive keeps the
            // background (the area's touch item) receiving presses that first hit the row.
            background.ForceActive = true; // the area also hears presses that land on its rows
            var content = new GameObject("Content");
            var row = Place<tk2dUIItem>("Row", i => i.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 2, 1), content.transform);
            // At z -1 the row is nearer the camera than the background, so the press at the screen
            // centre hits the row first. ManuallySetParent links the row to the background item.
            row.transform.localPosition = new Vector3(0, 0, -1);
            row.ManuallySetParent(background);
            string log = "";
            row.OnUp += () => log += "up ";
            row.OnClick += () => log += "click ";
            Place<tk2dUIScrollableArea>("Area", a => { a.TouchItem = background; a.ContentObject = content; a.VisibleAreaLength = 4; a.ContentLength = 10; });
            UnityEngine.StandIn.Engine.RunFrames(1);

            Mouse(new Vector2(960, 540), true);
            for (int y = 540; y <= 756; y += 54) Mouse(new Vector2(960, y), true);
            // Once the drag moves the content, the row gets its up without a click, and releasing
            // later adds nothing. The content still moved the full 2 units.
            Assert.Equal("up ", log);
            Assert.Equal(2f, content.transform.localPosition.y, 2);
            Mouse(new Vector2(960, 756), false);
            Assert.Equal("up ", log);
        }

        [Fact]
        public void ScrollableArea_WheelOverItAndItsScrollbarMoveTheContentAndEachFollowsTheOther()
        {
            var background = Button();
            background.HoverEnabled = true;
            var content = new GameObject("Content");
            var bar = new GameObject("Bar").transform;
            // The bar track is 5 long with a 1-long handle, so the handle can travel 4 units.
            // Scroll percent p puts the bar at -4p, for example -0.4 at 0.1.
            var scrollbar = Place<tk2dUIScrollbar>("Scrollbar", s => { s.barTransform = bar; s.barLength = 5; s.barButtonLength = 1; });
            var area = Place<tk2dUIScrollableArea>("Area", a =>
            {
                a.TouchItem = background;
                a.ContentObject = content;
                a.Scrollbar = scrollbar;
                a.VisibleAreaLength = 4;
                a.ContentLength = 10;
            });

            // The release over the area counts as hover because HoverEnabled is set on the touch
            // item. The wheel only scrolls while the pointer hovers the area.
            Mouse(new Vector2(960, 540), false); // pointer over the area
            // One wheel step of -1 moves the scroll percent by 0.1. That moves the content 0.1 × 6
            // = 0.6 up, and the scrollbar follows to the same 0.1.
            Input.SetAxis("Mouse ScrollWheel", -1);
            UnityEngine.StandIn.Engine.RunFrames(1);
            Assert.Equal(0.1f, area.ScrollPercent, 3);
            Assert.Equal(0.6f, content.transform.localPosition.y, 3);
            Assert.Equal(0.1f, scrollbar.ScrollPercent, 3);
            Assert.Equal(-0.4f, bar.localPosition.y, 3);

            // Moving the scrollbar by its fixed step drives the area the other way round: 0.1 more
            // gives a percent of 0.2 and content at 1.2.
            scrollbar.ScrollDownFixed();
            Assert.Equal(0.2f, area.ScrollPercent, 3);
            Assert.Equal(1.2f, content.transform.localPosition.y, 3);

            // The pointer moves off the area, so hover ends, and the same wheel step leaves the
            // percent at 0.2.
            Mouse(new Vector2(10, 10), false); // pointer gone: the wheel no longer scrolls it
            Input.SetAxis("Mouse ScrollWheel", -1);
            UnityEngine.StandIn.Engine.RunFrames(1);
            Assert.Equal(0.2f, area.ScrollPercent, 3);
        }

        [Fact]
        public void DropDownMenu_ClickOpensTheListAndChoosingAnItemSelectsItAndCloses()
        {
            var button = Button();
            // The template carries its own collider, uiItem and child label mesh. Each menu row is
            // made from it with a height of 1.
            var template = Place<tk2dUIDropDownItem>("Template", t =>
            {
                t.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 1, 1);
                t.uiItem = t.gameObject.AddComponent<tk2dUIItem>();
                t.LabelMesh = Place<tk2dTextMesh>("Label", null, t.transform);
                t.height = 1;
            });
            var label = Place<tk2dTextMesh>("Selected");
            var menu = Place<tk2dUIDropDownMenu>("Menu", m =>
            {
                m.ButtonItem = button;
                m.LabelMesh = label;
                m.ItemTemplate = template;
                m.ItemSpacing = 2;
                // The starting list a scene sets.
                typeof(tk2dUIDropDownMenu).GetField("startingItemList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(m, new[] { "easy", "normal", "hard" });
            });
            int changes = 0;
            menu.SelectionChanged += () => changes++;
            // The true argument finds inactive children too. The rows exist from the start but
            // stay hidden until the button is clicked.
            var rows = menu.GetComponentsInChildren<tk2dUIDropDownItem>(true);
            Assert.Equal(new[] { "easy", "normal", "hard" }, System.Array.ConvertAll(rows, r => r.LabelText));
            Assert.DoesNotContain(rows, r => r.gameObject.activeSelf);
            // Before any choice, the first entry is shown on the menu's label.
            Assert.Equal("easy", label.text);

            Mouse(new Vector2(960, 540), true);
            Mouse(new Vector2(960, 540), false);
            Assert.All(rows, r => Assert.True(r.gameObject.activeSelf));
            // The second row sits 2 + 1 units below the menu: 3 * 108 pixels.
            Mouse(new Vector2(960, 216), true);
            Mouse(new Vector2(960, 216), false);
            // Choosing the second row sets index 1, copies its text to CurrentText and the label,
            // raises SelectionChanged once and hides all rows again.
            Assert.Equal(1, menu.GetSelectedIndex());
            Assert.Equal("normal", menu.CurrentText);
            Assert.Equal("normal", label.text);
            Assert.Equal(1, changes);
            Assert.DoesNotContain(rows, r => r.gameObject.activeSelf);
        }

        // A field over the 2x2 button: its label, placeholder mesh and caret.
        static tk2dUITextInput TextInput(out tk2dTextMesh label, out tk2dTextMesh placeholder, out GameObject caret)
        {
            var item = Button();
            var l = label = new GameObject("Label").AddComponent<tk2dTextMesh>();
            var p = placeholder = new GameObject("Placeholder").AddComponent<tk2dTextMesh>();
            var c = caret = new GameObject("Caret");
            // In this wiring the mesh the test calls the placeholder is the field's CaretMesh, and
            // the object it calls the caret is the BorderObject. The starting Text "name" shows on
            // that mesh. MaxLength 5 caps what is kept.
            var input = Place<tk2dUITextInput>("Input", i => { i.UiItem = item; i.TextMesh = l; i.CaretMesh = p; i.BorderObject = c; i.Text = "name"; i.MaxLength = 5; i.MaxWidth = 10; });
            UnityEngine.StandIn.Engine.RunFrames(1);
            return input;
        }

        [Fact]
        public void TextInput_ClickFocusesKeyboardTextFillsUpToMaxLengthAndFocusLossShowsThePlaceholder()
        {
            var input = TextInput(out var label, out var placeholder, out var caret);
            int changes = 0;
            input.OnChange += _ => changes++;
            // Before focus, the mesh assigned as CaretMesh is visible and shows the initial text
            // "name".
            Assert.True(placeholder.gameObject.activeSelf);
            Assert.Equal("name", placeholder.text);

            Mouse(new Vector2(960, 540), true);
            Mouse(new Vector2(960, 540), false);
            Assert.True(input.IsFocused);
            Assert.True(caret.activeSelf);
            // Keyboard text "hello world" is cut to MaxLength 5, so "hello" is kept and shown on
            // the label, and OnChange has fired.
            TouchScreenKeyboard.current.text = "hello world";
            UnityEngine.StandIn.Engine.RunFrames(1);
            Assert.Equal("hello", input.GetText());
            Assert.Equal("hello", label.text);
            Assert.True(label.gameObject.activeSelf);
            Assert.True(changes > 0);

            // The keyboard text is emptied first, so when focus is lost by clicking outside there
            // is no text, and the CaretMesh object shows again while the label hides.
            TouchScreenKeyboard.current.text = "";
            UnityEngine.StandIn.Engine.RunFrames(1);
            Mouse(new Vector2(10, 10), true);
            Mouse(new Vector2(10, 10), false);
            Assert.False(input.IsFocused);
            Assert.False(caret.activeSelf);
            Assert.True(placeholder.gameObject.activeSelf);
            Assert.False(label.gameObject.activeSelf);

            // Closing the keyboard with new text: the change is reported and editing ends.
            input.SetActive(true);
            changes = 0;
            TouchScreenKeyboard.current.text = "xy";
            // Setting the status to Done and running two frames takes the keyboard's final text
            // "xy" into the field, raises OnChange and drops focus.
            TouchScreenKeyboard.current.status = TouchScreenKeyboard.Status.Done;
            UnityEngine.StandIn.Engine.RunFrames(2);
            Assert.Equal("xy", input.GetText());
            Assert.True(changes > 0);
            Assert.False(input.IsFocused);

            // A field without a placeholder mesh takes focus and text.
            input.CaretMesh = null;
            input.SetText("");
            input.SetActive(true);
            input.SetText("ab");
            Assert.True(input.IsFocused);
            Assert.Equal("ab", label.text);
            Assert.True(label.gameObject.activeSelf);
        }

        [Fact]
        public void TextInput_InTheEditorTypedKeysAppendAndBackspaceDeletes()
        {
            // In the editor, input comes from typed characters rather than a TouchScreenKeyboard.
            // The finally block restores the player platform so later tests aren't affected.
            Application.platform = RuntimePlatform.WindowsEditor;
            try
            {
                var input = TextInput(out _, out _, out _);
                TouchScreenKeyboard.current = null;
                input.SetActive(true);
                // "ab" is appended; then the backspace in "\bc" removes the b and c is added,
                // giving "ac". The keyboard stays null the whole time.
                Input.TypeText("ab\n");
                UnityEngine.StandIn.Engine.RunFrames(1);
                Input.TypeText("\bc");
                UnityEngine.StandIn.Engine.RunFrames(1);
                Assert.Equal("ac", input.GetText());
                Assert.Null(TouchScreenKeyboard.current);
            }
            finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        }

        class GroupListener : MonoBehaviour
        {
            public int Selections;
            /// <summary>
            /// This method is reached by name through SendMessageMethodName, with the group as its
            /// argument.
            /// </summary>
            void OnChoice(tk2dUIToggleButtonGroup g) => Selections++;
        }

        [Fact]
        public void ToggleGroup_KeepsOneButtonOnAndMultiStateToggleStepsThroughItsStates()
        {
            var item = Button();
            var first = Place<tk2dUIToggleButton>("First");
            var second = Place<tk2dUIToggleButton>("Second", t => t.uiItem = item);
            var target = new GameObject("Target").AddComponent<GroupListener>();
            // The toggle list is private, so it is set by reflection. Only the second toggle uses
            // the shared button, so clicks at the centre choose it; the first starts out as the
            // current button.
            var group = Place<tk2dUIToggleButtonGroup>("Group", g => { g.SendMessageTarget = target.gameObject; g.SendMessageMethodName = "OnChoice"; typeof(tk2dUIToggleButtonGroup).GetField("toggleBtns", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(g, new[] { first, second }); });
            Assert.Same(first, group.CurrentToggleButton);
            Mouse(new Vector2(960, 540), true);
            Mouse(new Vector2(960, 540), false);
            Assert.Equal(1, group.SelectedToggleButton);
            Assert.False(first.IsOn);
            // Clicking the button that is already selected keeps it on, so the group always has
            // one toggle on.
            Mouse(new Vector2(960, 540), true);
            Mouse(new Vector2(960, 540), false);
            Assert.True(second.IsOn); // the chosen one stays on
            // Setting the index from code switches the first back on and the second off. Along
            // with the two clicks, this brings the target's message count to 3.
            group.SelectedToggleButton = 0;
            Assert.True(first.IsOn && !second.IsOn);
            Assert.Equal(3, target.Selections);

            var states = new[] { new GameObject("A"), new GameObject("B"), new GameObject("C") };
            // The multi-state toggle shares the same item, so every click below also reaches it.
            var multi = Place<tk2dUIMultiStateToggleButton>("Multi", m => { m.uiItem = item; m.StateObjects = states; });
            UnityEngine.StandIn.Engine.RunFrames(1);
            // Three clicks over three states wrap the state from 0 back to 0. A fourth click shows
            // only B, state 1.
            for (int i = 0; i < 3; i++) { Mouse(new Vector2(960, 540), true); Mouse(new Vector2(960, 540), false); }
            Assert.Equal(0, multi.ToggleState);
            Mouse(new Vector2(960, 540), true);
            Mouse(new Vector2(960, 540), false);
            Assert.Equal(new[] { false, true, false }, System.Array.ConvertAll(states, s => s.activeSelf));
            // An out-of-range state of 9 ends with the last state object, C, shown.
            multi.ToggleState = 9;
            Assert.True(states[2].activeSelf);
        }

        [Fact]
        public void UpDownHoverAndSoundItems_FollowPressReleaseAndHover()
        {
            var item = Button();
            item.HoverEnabled = true;
            GameObject up = new GameObject("Up"), down = new GameObject("Down"), idle = new GameObject("Idle"), over = new GameObject("Over");
            Place<tk2dUIUpDownButton>("UpDown", b => { b.uiItem = item; b.UpStateObject = up; b.DownStateObject = down; });
            var hover = Place<tk2dUIHoverItem>("Hover", h => { h.uiItem = item; h.IdleObject = idle; h.HoverObject = over; });
            AudioClip press = AudioClip.Create("press", 1, 1, 1, false), release = AudioClip.Create("release", 1, 1, 1, false), click = AudioClip.Create("click", 1, 1, 1, false);
            Place<tk2dUISoundItem>("Sound", s => { s.uiItem = item; s.DownSound = press; s.UpSound = release; s.ClickSound = click; });
            // A frame with the pointer outside sets the start states: Up and Idle shown, Down and
            // Over hidden.
            Mouse(new Vector2(10, 10), false);
            Assert.True(up.activeSelf && idle.activeSelf && !down.activeSelf && !over.activeSelf);

            Mouse(new Vector2(960, 540), false);
            Assert.True(hover.IsOver && over.activeSelf && !idle.activeSelf);
            Mouse(new Vector2(960, 540), true);
            Assert.True(down.activeSelf && !up.activeSelf);
            Mouse(new Vector2(960, 540), false);
            Assert.True(up.activeSelf && !down.activeSelf);
            Mouse(new Vector2(10, 10), false);
            Assert.True(idle.activeSelf && !over.activeSelf);
            // The UI audio manager's source recorded one shot per event, in order: press on down,
            // release on up, click on the click.
            Assert.Equal(new[] { press, release, click }, tk2dUIAudioManager.Instance.GetComponent<AudioSource>().PlayedOneShots);
        }

        [Fact]
        public void DragItem_FollowsThePointerFromWhereItWasGrabbedUntilReleased()
        {
            var item = Button();
            // The drag component is added while the object is inactive and its uiItem is set
            // before reactivating. Its enable step therefore runs with the item already set.
            item.gameObject.SetActive(false);
            item.gameObject.AddComponent<tk2dUIDragItem>().uiItem = item;
            item.gameObject.SetActive(true);
            UnityEngine.StandIn.Engine.RunFrames(1);
            // The grab happens 40 pixels right of the item's centre. The item keeps that offset,
            // so it moves by the pointer's displacement rather than jumping to the pointer.
            Mouse(new Vector2(1000, 540), true);
            Mouse(new Vector2(1100, 640), true);
            Mouse(new Vector2(1100, 640), false);
            // The pointer moves again after release, to (1500, 900), and the item doesn't follow,
            // so its final position reflects only the 100-pixel move made while held.
            Mouse(new Vector2(1500, 900), false);
            // 100 pixels each way at 108 pixels a unit (orthographic size 5 over 1080 pixels).
            Assert.Equal(100f / 108f, item.transform.position.x, 3);
            Assert.Equal(100f / 108f, item.transform.position.y, 3);
        }
    }
}
