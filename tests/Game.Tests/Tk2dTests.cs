/*
 * Tests the tk2d sprite toolkit in the scene harness of its SceneTest base: plain, clipped, tiled
 * and sliced sprites, animators, attach points, text meshes, tile maps and their colliders,
 * cameras, camera anchors and a progress bar. Most tests build a two-sprite atlas with Atlas(),
 * place components that use it, and compare the generated mesh vertices, uvs and triangles with
 * values worked out from 32 pixels a unit. Time moves only through Engine.RunSeconds and
 * RunFrames, so animation, deferred text commits and camera updates are stepped before each
 * assertion. Tests that change global state (screen size, resource roots, current platform) put it
 * back in a finally block.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// All helpers share one atlas layout: sprite 0 is "wide" and sprite 1 is "small", so spriteId
    /// 1 and SetSprite(1) both mean "small".
    /// </summary>
    public class Tk2dSpriteTests : SceneTest
    {
        // Two sprites cut from one 128x64 texture, 32 pixels a unit: "wide" 64x32 anchored at its
        // centre, "small" 32x32 anchored at its lower left.
        static tk2dSpriteCollectionData Atlas()
        {
            var tex = new Texture2D(128, 64);
            // At 32 pixels a unit, "wide" spans 2x1 units and its anchor (32, 16) is its centre,
            // so its quad runs from (-1, -0.5) to (1, 0.5); "small" is 1x1 unit and runs from (0,
            // 0) to (1, 1).
            return SpriteCollectionBuilder.CreateFromTexture(tex, tk2dSpriteCollectionSize.PixelsPerMeter(32),
                new[] { "wide", "small" },
                new[] { new Rect(0, 0, 64, 32), new Rect(64, 0, 32, 32) },
                new[] { new Vector2(32, 16), SpriteGeometryBuilder.GetAnchorOffset(tk2dBaseSprite.Anchor.LowerLeft, 32, 32) });
        }

        /// <summary>
        /// In a sprite's quad, index 0 is the lower-left corner and index 3 the upper-right, as the
        /// assertions below read them.
        /// </summary>
        static Vector3[] Vertices(tk2dBaseSprite s) => s.GetComponent<MeshFilter>().mesh.vertices;

        // An empty tile map of the atlas's tiles, one unit a tile, with one layer.
        static tk2dTileMap TileMap(tk2dSpriteCollectionData atlas, int width, int height, int partitionX, int partitionY)
        {
            var data = ScriptableObject.CreateInstance<tk2dTileMapData>();
            data.tileSize = new Vector3(1, 1, 0);
            data.tilePrefabs = new GameObject[2];
            // The layer's name, "Ground", is the name its render object is later found under.
            data.tileMapLayers = new[] { new tk2dRuntime.TileMap.LayerInfo { name = "Ground", hash = 1 } };
            return Place<tk2dTileMap>("Map", m => { m.data = data; m.Editor__SpriteCollection = atlas; m.width = width; m.height = height; m.partitionSizeX = partitionX; m.partitionSizeY = partitionY; });
        }

        // A 2x1 tile map of "small" twice, "small" colliding in a box of the given centre and extents
        // (its lower half); not built yet.
        static tk2dTileMap TwoBoxedTiles(tk2dSpriteCollectionData atlas, Vector3 boxCentre, Vector3 boxExtents)
        {
            // With centre and extents both (0.5, 0.25), the box spans x 0 to 1 and y 0 to 0.5 of
            // the tile.
            atlas.spriteDefinitions[1].colliderType = tk2dSpriteDefinition.ColliderType.Box;
            atlas.spriteDefinitions[1].colliderVertices = new[] { boxCentre, boxExtents };
            // A 2x1 map partitioned 2x1 fits in a single chunk, so both tiles' colliders come out
            // of chunk (0, 0).
            var map = TileMap(atlas, 2, 1, 2, 1);
            // Arguments are x, y, layer, then sprite id.
            map.SetTile(0, 0, 0, 1);
            map.SetTile(1, 0, 0, 1);
            return map;
        }

        [Fact]
        public void SetSpriteByName_RebuildsTheMeshAndFlipsMirrorIt()
        {
            var atlas = Atlas();
            var sprite = Place<tk2dSprite>("Icon", s => s.Collection = atlas);
            // A new sprite shows sprite 0, "wide", centred on its anchor.
            Assert.Equal(new[] { new Vector3(-1, -0.5f, 0), new Vector3(1, 0.5f, 0) }, new[] { Vertices(sprite)[0], Vertices(sprite)[3] });
            // The atlas has no normals: a normal or tangent array that doesn't match the four
            // vertices is refused by the mesh, so there are none.
            var mesh = sprite.GetComponent<MeshFilter>().mesh;
            Assert.Equal(4, mesh.vertices.Length);
            Assert.Empty(mesh.normals);
            Assert.Empty(mesh.tangents);

            tk2dBaseSprite changed = null;
            // SetSprite raises SpriteChanged and passes the sprite itself.
            sprite.SpriteChanged += s => changed = s;
            Assert.True(sprite.SetSprite("small"));
            Assert.Same(sprite, changed);
            Assert.Equal(1, sprite.spriteId);
            Assert.Equal("small", sprite.CurrentSprite.name);
            // "small" is anchored at its lower left, so its quad runs from the origin to (1, 1).
            Assert.Equal(new[] { Vector3.zero, new Vector3(1, 1, 0) }, new[] { Vertices(sprite)[0], Vertices(sprite)[3] });
            // Its region is the top half of the texture, from u 0.5.
            Assert.Equal(new Vector2(0.5f, 0.5f), sprite.GetComponent<MeshFilter>().mesh.uv[0]);

            sprite.FlipX = true;
            // FlipX mirrors about the anchor: the upper-right corner (1, 1) moves to (-1, 1).
            Assert.Equal(new Vector3(-1, 1, 0), Vertices(sprite)[3]);
            sprite.color = new Color(1, 0, 0, 1);
            // The colour goes to every vertex as Color32, so 1.0 becomes 255.
            Assert.All(sprite.GetComponent<MeshFilter>().mesh.colors32, c => Assert.Equal(new Color32(255, 0, 0, 255), c));
            Assert.Empty(Errors);
        }

        [Fact]
        public void SetSprite_UnknownNameKeepsTheSpriteAndLogs()
        {
            var atlas = Atlas();
            var sprite = Place<tk2dSprite>("Icon", s => s.Collection = atlas);
            Assert.False(sprite.SetSprite("missing"));
            // A missing name resolves to id 0, yet SetSprite returns false and keeps the current
            // sprite; exactly one error is logged.
            Assert.Equal(0, sprite.GetSpriteIdByName("missing"));
            Assert.Equal("wide", sprite.CurrentSprite.name);
            Assert.Single(Errors);
        }

        // A sprite whose vertices alone are refreshed, as on a change of depth.
        class DepthSprite : tk2dSprite { public void ChangeDepth() => UpdateZDepth(); }

        [Fact]
        public void SpriteWithNoNormalArrays_RefreshesItsVerticesAlone()
        {
            var atlas = Atlas();
            // A definition made in code may hold no normal or tangent array at all.
            atlas.spriteDefinitions[0].normals = null;
            atlas.spriteDefinitions[0].tangents = null;
            var sprite = Place<DepthSprite>("Icon", s => s.Collection = atlas);
            // UpdateZDepth rewrites only the vertices; with null normal and tangent arrays the
            // mesh still takes them and keeps no normals.
            sprite.ChangeDepth();
            var mesh = sprite.GetComponent<MeshFilter>().mesh;
            Assert.Equal(new Vector3(1, 0.5f, 0), mesh.vertices[3]);
            Assert.Empty(mesh.normals);
            Assert.Empty(mesh.tangents);
        }

        [Fact]
        public void FitBounds_GrowsTheSpriteAndKeepsItsLowerCornerInPlace()
        {
            var sprite = Place<tk2dSprite>("Icon", s => s.Collection = Atlas());
            // "wide" is 2x1 units about its centre; one more unit on the right makes it 3 wide.
            sprite.FitBounds(Vector3.zero, new Vector3(1, 0, 0));
            Assert.Equal(new Vector3(1.5f, 1, 1), sprite.scale);
            Assert.Equal(new Vector3(0.5f, 0, 0), sprite.transform.position);
            Assert.Equal(new[] { new Vector3(-1.5f, -0.5f, 0), new Vector3(1.5f, 0.5f, 0) }, new[] { Vertices(sprite)[0], Vertices(sprite)[3] });
        }

        [Fact]
        public void ClippedSprite_ShowsOnlyTheClipRect()
        {
            var atlas = Atlas();
            var bar = Place<tk2dClippedSprite>("Bar", s => s.Collection = atlas);
            // The health bar's use: the left 0.25 of the sprite, full height.
            bar.SetClipRect(new Rect(0, 0, 0.25f, 1));
            var mesh = bar.GetComponent<MeshFilter>().mesh;
            // A quarter of 2 units is 0.5, so the quad runs from x -1 to -0.5 over the full
            // height.
            Assert.Equal(new[] { new Vector3(-1, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0) }, new[] { mesh.vertices[0], mesh.vertices[3] });
            // "wide" covers u 0 to 0.5 of the texture, and a quarter of that ends at u 0.125.
            Assert.Equal(new Vector2(0.125f, 1f), mesh.uv[3]);
            // Two triangles over the four clipped vertices, in this index order.
            Assert.Equal(new[] { 0, 3, 1, 2, 3, 0 }, mesh.triangles);
        }

        [Fact]
        public void Animator_PlaysAClipFrameByFrameAndReportsItsEnd()
        {
            var atlas = Atlas();
            var library = new GameObject("Anims").AddComponent<tk2dSpriteAnimation>();
            // The frames show wide, small, wide; at 10 fps each frame lasts 0.1 s.
            var frames = new[] { 0, 1, 0 }.Select(id => new tk2dSpriteAnimationFrame { spriteCollection = atlas, spriteId = id }).ToArray();
            frames[1].triggerEvent = true;
            library.Clips = new[] { new tk2dSpriteAnimationClip { name = "blink", fps = 10, frames = frames, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once } };
            var sprite = Place<tk2dSprite>("Eye", s => s.Collection = atlas);
            var animator = sprite.gameObject.AddComponent<tk2dSpriteAnimator>();
            animator.Library = library;
            int triggered = -1; tk2dSpriteAnimationClip done = null;
            animator.FrameTriggered = (a, clip, frame) => triggered = frame;
            animator.AnimationCompleted = (a, clip) => done = clip;

            animator.Play("blink");
            Assert.True(animator.IsPlaying("blink"));
            // At 0.15 s the clip is on its second frame, the one that triggers, so the callback
            // receives frame index 1.
            UnityEngine.StandIn.Engine.RunSeconds(0.15f);
            Assert.Equal("small", sprite.CurrentSprite.name);
            Assert.Equal(1, triggered);
            // At 0.35 s the 0.3 s clip is over. Once stops on the last frame, "wide", and reports
            // completion.
            UnityEngine.StandIn.Engine.RunSeconds(0.2f);
            Assert.Equal("wide", sprite.CurrentSprite.name);
            Assert.Same(library.Clips[0], done);
            Assert.False(animator.Playing);
        }

        [Fact]
        public void AnimatedSprite_PlaysItsClipOnStartAndReportsTheClipIndex()
        {
            var atlas = Atlas();
            var library = new GameObject("Anims").AddComponent<tk2dSpriteAnimation>();
            var frames = new[] { 1, 0 }.Select(id => new tk2dSpriteAnimationFrame { spriteCollection = atlas, spriteId = id }).ToArray();
            library.Clips = new[] { new tk2dSpriteAnimationClip { name = "idle", fps = 10, frames = frames, wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop },
                new tk2dSpriteAnimationClip { name = "hit", fps = 10, frames = frames, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once } };
            int finished = -1;
            var sprite = Place<tk2dAnimatedSprite>("Slime", s =>
            {
                s.Collection = atlas;
                // Clip index 1 is "hit"; playAutomatically starts it when the sprite starts.
                Wire.Set(s, "anim", library); Wire.Set(s, "clipId", 1); s.playAutomatically = true;
                s.AnimationCompleteDelegate = (a, clip) => finished = clip;
            });

            // At 0.05 s "hit" is on its first frame, sprite 1, "small".
            UnityEngine.StandIn.Engine.RunSeconds(0.05f);
            Assert.True(sprite.IsPlaying("hit"));
            Assert.Equal("small", sprite.CurrentSprite.name);
            UnityEngine.StandIn.Engine.RunSeconds(0.3f);
            // This delegate is given the clip's index, 1, not the clip object.
            Assert.Equal(1, finished);
            Assert.False(sprite.Playing);

            sprite.Play("idle");
            // Loop keeps "idle" playing well past its 0.2 s length.
            UnityEngine.StandIn.Engine.RunSeconds(0.5f);
            Assert.True(sprite.IsPlaying("idle"));
            sprite.Stop();
            Assert.False(sprite.Playing);

            // Made in code on an active object: the library and clip still reach its animator.
            var made = tk2dAnimatedSprite.AddComponent(new GameObject("Bat"), library, 1);
            made.Play();
            Assert.True(made.IsPlaying("hit"));
        }

        [Fact]
        public void CollectionWithPlatformData_LoadsThePlatformsCollectionThroughTk2dSystem()
        {
            // A fresh temp folder per run, so parallel or repeated runs don't collide.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tk2d-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "tk2d"));
            // The file named after guid g2x points to the resource "atlas@2x"; the next file is
            // that resource, carrying guid g2x.
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "tk2d", "tk2d_g2x.json"), "{ \"$type\": \"tk2dResource\", \"objectReference\": \"atlas@2x\" }");
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "atlas@2x.json"), "{ \"$type\": \"tk2dSpriteCollectionData\", \"guid\": \"g2x\" }");
            // Inserted at the front, so this root is searched before the others.
            Resources.Roots.Insert(0, root);
            // Platform "2x" is at index 1 of the collection's spriteNames, which pairs it with
            // platformGuids[1], "g2x".
            tk2dSystem.CurrentPlatform = "2x";
            try
            {
                var data = Place<tk2dSpriteCollectionData>("Atlas", d => { d.hasPlatformData = true; d.spriteNames = new[] { "1x", "2x" }; d.platformGuids = new[] { "g1x", "g2x" }; });
                Assert.Equal("g2x", data.inst.guid);
                // inst loads the platform collection once and then returns the same object.
                Assert.Same(data.inst, data.inst);
            }
            finally
            {
                // Restores the platform and the resource roots so that later tests see neither.
                tk2dSystem.CurrentPlatform = "";
                Resources.Roots.Remove(root);
                System.IO.Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AttachPoint_FollowsTheSpritesAttachPoints()
        {
            var atlas = Atlas();
            // Only sprite 1, "small", has an attach point.
            atlas.spriteDefinitions[1].attachPoints = new[] { new tk2dSpriteDefinition.AttachPoint { name = "hand", position = new Vector3(0.5f, 1, 0), angle = 30 } };
            var sprite = Place<tk2dSprite>("Hero", s => s.Collection = atlas);
            var attach = sprite.gameObject.AddComponent<tk2dSpriteAttachPoint>();

            sprite.SetSprite("small");
            // Each attach point gets one transform, named after it and parented to the sprite.
            var hand = Assert.Single(attach.AttachTransforms);
            Assert.Equal("hand", hand.name);
            Assert.Same(sprite.transform, hand.parent);
            Assert.Equal(new Vector3(0.5f, 1, 0), hand.localPosition);
            sprite.FlipX = true;
            sprite.SetSprite("wide");
            sprite.SetSprite("small");
            // With FlipX the point's x is mirrored, from 0.5 to -0.5. Switching to "wide" and back
            // keeps the same single transform instead of adding a second one.
            Assert.Equal(new Vector3(-0.5f, 1, 0), hand.localPosition);
            Assert.Single(attach.AttachTransforms);
        }

        // A font of two 1x1 glyphs, A and B, advancing 1.5; line height 1.
        static tk2dFontData Font()
        {
            var font = new GameObject("Font").AddComponent<tk2dFontData>();
            // A line height of 1 puts each text line one unit below the last.
            font.LineHeight = 1;
            font.BaseMaterial = new Material(Shader.Find("tk2d/BlendVertexColor"));
            font.UseCharDictionary = true;
            font.CharDictionary = new System.Collections.Generic.Dictionary<int, tk2dFontChar>();
            // Three entries, the null character, A and B, each a 1x1 glyph that advances 1.5.
            foreach (char c in "\0AB")
                font.CharDictionary[c] = new tk2dFontChar { PositionMin = Vector3.zero, PositionMax = Vector3.one, UvMax = Vector3.one, advance = 1.5f };
            font.kerning = new tk2dFontKerning[0];
            return font;
        }

        [Fact]
        public void TextMesh_LaysOutGlyphsAndCommitsChangesAtTheEndOfTheFrame()
        {
            // maxChars 3 caps the mesh at three glyph quads.
            var label = Place<tk2dTextMesh>("Label", t => { t.font = Font(); t.anchor = TextAnchor.UpperLeft; t.maxChars = 3; });
            label.text = "AB";
            var mesh = label.GetComponent<MeshFilter>().mesh;
            // Setting text leaves the mesh untouched until the end of the frame.
            Assert.Equal(0, label.DrawnCharacters);
            UnityEngine.StandIn.Engine.RunFrames(1);

            Assert.Equal(2, label.DrawnCharacters);
            // Upper-left anchored: the first line sits one line height below the origin.
            Assert.Equal(new[] { new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector3(1.5f, -1, 0) },
                new[] { mesh.vertices[0], mesh.vertices[3], mesh.vertices[4] });
            // The third quad has no glyph, so its vertices are collapsed to zero.
            Assert.Equal(Vector3.zero, mesh.vertices[8]);

            label.color = Color.red;
            // Commit applies the change at once. Four characters exceed maxChars 3, so only three
            // are drawn.
            label.text = "ABAB";
            label.Commit();
            Assert.Equal(3, label.DrawnCharacters);
            Assert.Equal(new Color32(255, 0, 0, 255), mesh.colors32[0]);
        }

        [Fact]
        public void TextMesh_DictionaryFontBreaksTheLineAtANewline()
        {
            // The font has no '\n' glyph: the newline must still start a line, as it is measured.
            var label = Place<tk2dTextMesh>("Label", t => { t.font = Font(); t.anchor = TextAnchor.UpperLeft; t.maxChars = 3; });
            label.text = "A\nBB";
            label.Commit();
            var v = label.GetComponent<MeshFilter>().mesh.vertices;
            Assert.Equal(3, label.DrawnCharacters);
            // v[0] is A's lower left on line one; v[4] is the first B at the start of line two (y
            // -2); v[8] is the second B, 1.5 further right.
            Assert.Equal(new[] { new Vector3(0, -1, 0), new Vector3(0, -2, 0), new Vector3(1.5f, -2, 0) }, new[] { v[0], v[4], v[8] });
            // Width 3 is the two 1.5 advances of "BB", the longer line; height -2 is two lines
            // going down.
            Assert.Equal(new Vector2(3, -2), label.GetMeshDimensionsForString(label.text));
        }

        [Fact]
        public void SpriteFromTexture_MakesASpriteOfTheWholeTextureAtItsAnchor()
        {
            var maker = Place<tk2dSpriteFromTexture>("Portrait");
            // 200x100 pixels at 100 a unit is 2x1 units, anchored at its lower left.
            maker.Create(tk2dSpriteCollectionSize.PixelsPerMeter(100), new Texture2D(200, 100) { name = "hero" }, tk2dBaseSprite.Anchor.LowerLeft);
            var sprite = maker.GetComponent<tk2dSprite>();
            var mesh = sprite.GetComponent<MeshFilter>().mesh;
            Assert.Equal(new[] { Vector3.zero, new Vector3(2, 1, 0) }, new[] { mesh.vertices[0], mesh.vertices[3] });

            var first = sprite.Collection;
            // The second Create replaces the first collection, which is gone after the frame.
            maker.Create(tk2dSpriteCollectionSize.PixelsPerMeter(100), new Texture2D(100, 100), tk2dBaseSprite.Anchor.MiddleCenter);
            UnityEngine.StandIn.Engine.RunFrames(1);
            // Unity's == reports a destroyed object as null, which Assert.Null, comparing
            // references, would not see.
            Assert.True(first == null);
            // 100x100 pixels centred spans ±0.5. The same mesh object was updated in place.
            Assert.Equal(new Vector3(0.5f, 0.5f, 0), mesh.vertices[3]);
        }

        [Fact]
        public void TileMap_BuildsAMeshForEachChunkThatHasTiles()
        {
            // A 4x4 map in 2x2 partitions has four chunks.
            var map = TileMap(Atlas(), 4, 4, 2, 2);

            map.SetTile(0, 0, 0, 1);
            // Tile (0, 0) falls in chunk 0 0 and tile (3, 2) in chunk 1 1; the other two chunks
            // stay empty and get no child.
            map.SetTile(3, 2, 0, 0);
            map.Build();

            Assert.Equal(1, map.GetTile(0, 0, 0));
            // An empty tile reads as -1.
            Assert.Equal(-1, map.GetTile(1, 1, 0));
            var layer = map.renderData.transform.Find("Ground");
            var chunks = Enumerable.Range(0, layer.childCount).Select(i => layer.GetChild(i)).ToArray();
            Assert.Equal(2, chunks.Length);
            var lowerLeft = chunks.Single(c => c.name == "Chunk 0 0").GetComponent<MeshFilter>().mesh;
            // Tile (0, 0) shows "small" (anchored at its lower left, 1x1 unit).
            Assert.Equal(4, lowerLeft.vertices.Length);
            Assert.Equal(new Vector3(1, 1, 0), lowerLeft.vertices[3]);
            // Only the two chunks holding tiles had their meshes built.
            Assert.Equal(2, map.MeshesTouched);

            map.ClearTile(3, 2, 0);
            map.Build();
            Assert.Equal(-1, map.GetTile(3, 2, 0));
        }

        [Fact]
        public void TileMapColliders_OutlineTheTilesBoxesAndFollowTheirFlips()
        {
            var atlas = Atlas();
            // Physics2D gives edge or polygon colliders instead of a mesh collider.
            foreach (var def in atlas.spriteDefinitions) def.physicsEngine = tk2dSpriteDefinition.PhysicsEngine.Physics2D;
            var map = TwoBoxedTiles(atlas, new Vector3(0.5f, 0.25f, 0), new Vector3(0.5f, 0.25f, 0));
            map.Build();

            // The two boxes join into one outline without the seam between them.
            var chunk = map.Layers[0].GetChunkAtIndex(0, 0);
            // The outline closes on its first point: five points around the rectangle from x 0 to
            // 2 and y 0 to 0.5.
            Assert.Equal(new[] { new Vector2(0, 0.5f), new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 0.5f), new Vector2(0, 0.5f) }, chunk.edgeColliders.Single().points);

            map.Layers[0].SetTileFlags(0, 0, SpriteTransform.Rot90);
            map.Layers[0].SetTileFlags(1, 0, SpriteTransform.FlipY);
            map.Build();
            // Turned, the first box stands on the tile's left half; flipped, the second moves to its upper half.
            Assert.Equal(2, chunk.edgeColliders.Count);
            // Rot90 turns the first box to x 0 to 0.5 and y 0 to 1.
            Assert.Contains(chunk.edgeColliders, e => e.points.Contains(new Vector2(0, 1)) && e.points.Contains(new Vector2(0.5f, 0)));
            // FlipY moves the second box to x 1 to 2 and y 0.5 to 1. The boxes no longer share an
            // edge, so they give two outlines.
            Assert.Contains(chunk.edgeColliders, e => e.points.Contains(new Vector2(2, 1)) && e.points.Contains(new Vector2(1, 0.5f)));

            // As polygons: a path for each box, the mirrored one still wound counter-clockwise.
            map.data.usePolygonColliders = true;
            // ForceBuild rebuilds with the polygon setting, after which no edge colliders remain.
            map.ForceBuild();
            Assert.Empty(chunk.edgeColliders);
            var polygon = chunk.gameObject.GetComponent<PolygonCollider2D>();
            Assert.Equal(2, polygon.pathCount);
            // Path 1 belongs to the second, flipped tile, listed counter-clockwise from its lower
            // left.
            Assert.Equal(new[] { new Vector2(1, 0.5f), new Vector2(2, 0.5f), new Vector2(2, 1), new Vector2(1, 1) }, polygon.GetPath(1));
        }

        [Fact]
        public void Camera_SizesTheViewByTheFirstResolutionOverrideThatMatchesTheScreen()
        {
            var go = MainCamera();
            var cam = go.AddComponent<tk2dCamera>();
            // Overrides are tried in order. The first matches only 1280x720; the wildcard takes
            // any other screen.
            cam.resolutionOverride = new[]
            {
                new tk2dCameraResolutionOverride { matchBy = tk2dCameraResolutionOverride.MatchMode.Resolution, width = 1280, height = 720, autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitWidth, fitMode = tk2dCameraResolutionOverride.FitMode.Center },
                new tk2dCameraResolutionOverride { matchBy = tk2dCameraResolutionOverride.MatchMode.Wildcard, autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitVisible, fitMode = tk2dCameraResolutionOverride.FitMode.Constant },
            };
            UnityEngine.StandIn.Engine.RunFrames(1);
            // 1920x1080 against the native 960x640 at 100 pixels a unit: the native height fits.
            Assert.Equal(3.2f, go.GetComponent<Camera>().orthographicSize, 4);
            // A Constant fit starts the view at the camera: 11.38 units across from there.
            Assert.Equal(new Vector2(0, 0), cam.ScreenExtents.min);
            // 1920 / 1.6875 = 1137.8 pixels, which at 100 a unit is 11.38 units.
            Assert.Equal(1920 / 1.6875f / 100, cam.ScreenExtents.width, 4);

            Screen.SetResolution(1280, 720, false);
            try
            {
                UnityEngine.StandIn.Engine.RunFrames(1);
                // The native width fills 1280 pixels: 9.6 units across, 5.4 up, centred.
                Assert.Equal(2.7f, go.GetComponent<Camera>().orthographicSize, 4);
                Assert.Equal(-4.8f, cam.ScreenExtents.xMin, 4);
            }
            finally { Screen.SetResolution(1920, 1080, false); }
        }

        [Fact]
        public void PixelPerfectHelper_ScalesByTheScreenWidthAndTheCamerasDistance()
        {
            var cam = MainCamera();
            cam.GetComponent<Camera>().fieldOfView = 90;
            cam.transform.position = new Vector3(0, 0, -10);
            // Inactive while ScreenWidth is set, so the value is in place before the component
            // activates.
            cam.SetActive(false);
            cam.AddComponent<tk2dPixelPerfectHelper>().ScreenWidth = 1280;
            cam.SetActive(true);
            // Twice the 640 reference width, tan 45 = 1, ten units from the sprites' plane.
            Assert.Equal(20f, tk2dPixelPerfectHelper.Instance.PerspectiveScale, 4);
            Assert.Equal(2f, tk2dPixelPerfectHelper.Instance.ScreenHeight, 4);
        }

        [Fact]
        public void TileMapMeshCollider_ExtrudesTheTilesBoxesWithTheirFlips()
        {
            var map = TwoBoxedTiles(Atlas(), new Vector3(0.5f, 0.25f, 0), new Vector3(0.5f, 0.25f, 0.5f));
            map.Layers[0].SetTileFlags(1, 0, SpriteTransform.FlipY);
            map.Build();

            var chunk = map.Layers[0].GetChunkAtIndex(0, 0);
            // The mesh built for the collider is the one the MeshCollider uses.
            Assert.Same(chunk.colliderMesh, chunk.meshCollider.sharedMesh);
            // Two boxes half a unit deep, the second flipped to its tile's upper half; the corner they share is welded.
            Assert.Equal(14, chunk.colliderMesh.vertices.Length);
            Assert.Contains(new Vector3(2, 1, 0.5f), chunk.colliderMesh.vertices);
            Assert.DoesNotContain(new Vector3(2, 0, 0.5f), chunk.colliderMesh.vertices);
            // 48 indices make 16 triangles, 8 for each box.
            Assert.Equal(48, chunk.colliderMesh.triangles.Length);
        }

        [Fact]
        public void CameraAnchor_PinsToTheScreenCornerEachFrame()
        {
            var cam = MainCamera();
            cam.AddComponent<tk2dCamera>();
            var anchor = Place<tk2dCameraAnchor>("TopRight", a => { a.AnchorCamera = cam.GetComponent<Camera>(); a.AnchorPoint = tk2dBaseSprite.Anchor.UpperRight; a.Offset = new Vector2(-10, -20); }, cam.transform);
            UnityEngine.StandIn.Engine.RunFrames(1);
            // 1920x1080 at 100 pixels a unit, centred on the camera; the offset is in pixels.
            Assert.True(Vector3.Distance(new Vector3(9.5f, 5.2f, 0), anchor.transform.localPosition) < 1e-4f);

            // Screen.width is set directly and restored in finally.
            Screen.width = 1280;
            try
            {
                UnityEngine.StandIn.Engine.RunFrames(1);
                // 1280 pixels are 12.8 units, half is 6.4, and minus 0.1 gives 6.3.
                Assert.Equal(6.3f, anchor.transform.localPosition.x, 3);
            }
            finally { Screen.width = 1920; }
        }

        [Fact]
        public void TiledSprite_RepeatsTheSpriteOverItsDimensions()
        {
            var atlas = Atlas();
            var floor = Place<tk2dTiledSprite>("Floor", t => { t.Collection = atlas; t.SetSprite(1); });
            // Dimensions are in pixels.
            floor.Dimensions = new Vector2(80, 40);
            var mesh = floor.GetComponent<MeshFilter>().mesh;
            // 32-pixel tiles: three across (the last cut to 16 pixels), two up, centred.
            Assert.Equal(24, mesh.vertices.Length);
            Assert.Equal(36, mesh.triangles.Length);
            // 80 by 40 pixels is 2.5 by 1.25 units, centred, so the corner is (-1.25, -0.625).
            Assert.Equal(new Vector3(-1.25f, -0.625f, 0), mesh.vertices[0]);
            // Vertex 11 is the third quad's upper right: x 1.25, y -0.625 + 1 = 0.375.
            Assert.Equal(new Vector3(1.25f, 0.375f, 0), mesh.vertices[11]);
            // The cut tile shows the left half of the sprite's uvs.
            Assert.Equal(0.625f, mesh.uv[11].x, 4);
        }

        [Fact]
        public void SlicedSprite_KeepsItsBordersWhileStretching()
        {
            var atlas = Atlas();
            var panel = Place<tk2dSlicedSprite>("Panel", s => { s.Collection = atlas; s.SetSprite(1); });
            // Borders are fractions of the 32-pixel sprite: 0.25 is 8 pixels, a quarter unit.
            panel.SetBorder(0.25f, 0.25f, 0.25f, 0.25f);
            panel.dimensions = new Vector2(128, 64);
            var v = panel.GetComponent<MeshFilter>().mesh.vertices;
            // 128x64 texels (4x2 units) from the lower left; the 8-pixel borders stay a quarter unit.
            Assert.Equal(16, v.Length);
            Assert.Equal(Vector3.zero, v[0]);
            // v[5] is row 1, column 1, the inner lower-left corner.
            Assert.Equal(new Vector3(0.25f, 0.25f, 0), v[5]);
            // v[10] is row 2, column 2: 4 - 0.25 and 2 - 0.25.
            Assert.Equal(new Vector3(3.75f, 1.75f, 0), v[10]);
            Assert.Equal(new Vector3(4, 2, 0), v[15]);
        }

        [Fact]
        public void ProgressBar_EmptySlicedFillKeepsItsSideBorders()
        {
            var atlas = Atlas();
            var fill = Place<tk2dSlicedSprite>("Fill", s => { s.Collection = atlas; s.SetSprite(1); });
            fill.SetBorder(0.1f, 0.25f, 0.1f, 0.25f);
            fill.dimensions = new Vector2(128, 32);
            var bar = Place<tk2dUIProgressBar>("Bar", b => b.SlicedSprite = fill);
            // "small" is 32 pixels wide, so its left and right borders take 8 pixels each.
            bar.Value = 0f;
            // At 0 the width is just the two 8-pixel borders, 16; the height stays 32.
            Assert.Equal(new Vector2(16, 32), fill.dimensions);
            bar.Value = 0.5f;
            // 16 + 0.5 × (128 − 16) = 72.
            Assert.Equal(new Vector2(72, 32), fill.dimensions);
        }
    }
}
