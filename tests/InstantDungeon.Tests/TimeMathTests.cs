/*
 * Checks the timing and math helpers: named clocks and their speeds, random number ranges and
 * seeding, range stepping, the maze makers and the camera and matrix math. Some cases use the
 * shared Engine.clocks and Engine.random, so those are reset or restored after use. Others build
 * their own ClockCollection or RandomNumberGenerator so they don't touch the shared state.
 */
using System;
using System.Threading;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using aldeTor.Time;
using Xunit;

namespace InstantDungeon.Tests
{
    public class TimeMathTests
    {
        [Fact]
        public void DefaultClockAtSpeedZeroStopsItsObjectsWhileMainRuns()
        {
            GameObject root = new GameObject();
            GameObject world = null, menu = null;
            root.CreateKid<GameObject>(ref world);
            root.CreateKid<GameObject>(ref menu);
            // menu follows the "main" clock while world keeps the default clock.
            menu.clock = "main";
            Engine.clocks.GetLoopDelta("main");

            // The finally puts default back to speed 1, so later tests that use Engine.clocks are
            // not left frozen.
            Engine.clocks.SetSpeed("default", 0f);
            try
            {
                // The 20 ms sleep gives main at least 10 ms of delta, and max_cpu_loop_delta caps
                // it from above.
                Thread.Sleep(20);
                Engine.clocks.Loop();
                root.KidsLoop(Engine.clocks.GetLoopDelta("default"));
            }
            finally
            {
                Engine.clocks.SetSpeed("default", 1f);
            }
            // At speed 0 the default clock adds nothing, so world's total_time stays at 0.
            Assert.Equal(0u, world.total_time);
            Assert.InRange(menu.total_time, 10u, Engine.max_cpu_loop_delta);

            // Start drops the time before it; a new name starts at 0; slow speeds keep fractions
            ClockCollection clocks = new ClockCollection();
            // The 30 ms slept before Start must not show up in the first delta, which stays under
            // 30.
            Thread.Sleep(30);
            clocks.Start();
            clocks.Loop();
            Assert.InRange(clocks.GetLoopDelta("default"), 0u, 29u);
            // The cap is 1 ms, so each 3 ms sleep still gives a default delta of exactly 1.
            clocks.SetMaxLoopDelta(1);
            clocks.SetSpeed("slow", 0.25f);
            // A clock name first used here starts with a delta of 0.
            Assert.Equal(0u, clocks.GetLoopDelta("slow"));
            uint slow = 0;
            for (int i = 0; i < 4; i++)
            {
                Thread.Sleep(3);
                clocks.Loop();
                Assert.Equal(1u, clocks.GetLoopDelta("default"));
                // At 0.25 speed each 1 ms frame is worth 0.25 ms. The fractions carry over, so
                // four frames add up to exactly 1.
                slow += clocks.GetLoopDelta("slow");
            }
            Assert.Equal(1u, slow);
        }

        [Fact]
        public void RandUpperBoundIsExclusive()
        {
            // the maze indexes its neighbour lists with Rand results
            TileMap map = new TileMap(15, 11, eEdgeMode.input_tile);
            MazeMaker2 maze = new MazeMaker2();
            for (int seed = 1; seed <= 20; seed++)
            {
                Engine.random.SetSeed(seed);
                maze.MakeMaze2(map, 1, 2, true, 0, 0);
                for (int y = 1; y < 11; y += 2)
                    for (int x = 1; x < 15; x += 2)
                        Assert.Equal(1, map.GetTile(x, y));
            }

            RandomNumberGenerator rng = new RandomNumberGenerator();
            bool[] seen = new bool[3];
            for (int i = 0; i < 1000; i++)
            {
                // Rand(0, 3) gives only 0, 1 or 2, and all three turn up within 1000 draws.
                int n = rng.Rand(0, 3);
                Assert.InRange(n, 0, 2);
                seen[n] = true;
                Assert.InRange(rng.RandSmall(5, 6), 5, 5);
                float f = rng.Rand(2f, 3f);
                Assert.True(f >= 2f && f < 3f);
                // A weight of 0 out of 1000 never comes up true, and 1000 out of 1000 always does.
                Assert.False(rng.CoinFlipWeighted(1000, 0));
                Assert.True(rng.CoinFlipWeighted(1000, 1000));
            }
            Assert.Equal(new[] { true, true, true }, seen);

            // Setting the same seed again repeats the same sequence.
            rng.SetSeed(42);
            int a = rng.Rand(0, 1000000), b = rng.Rand(0, 1000000);
            rng.SetSeed(42);
            Assert.Equal(a, rng.Rand(0, 1000000));
            Assert.Equal(b, rng.Rand(0, 1000000));
        }

        [Fact]
        public void RangesWrapToTheirEndsAndMazesStayInTheirRegion()
        {
            // With the last argument true, stepping -1 from 0 in the range 0..9 wraps to 9, and
            // stepping +1 from 9 wraps to 0.
            Assert.Equal(9, MathHelpers.StepThruRange(0, -1, 0, 9, true));
            Assert.Equal(0, MathHelpers.StepThruRange(9, 1, 0, 9, true));
            // The 2D cross product of the x and y unit vectors is 1.
            Assert.Equal(1f, new Vec2(1, 0).Cross(new Vec2(0, 1)));

            // an even region leaves the tiles right of and below it alone
            TileMap map = new TileMap(6, 6, eEdgeMode.TileZero);
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 6; x++)
                    map.SetTile(x, y, 9);
            MazeMaker maze = new MazeMaker();
            maze.SetFloorAndWall(1, 2);
            for (int seed = 1; seed <= 10; seed++)
            {
                maze.SetSeed(seed);
                // The maze region is 4 × 4 at the origin, so column 4 and row 4 must keep their
                // 9s.
                maze.MakeMaze1(map, 0, 0, 4, 4);
                for (int i = 0; i < 6; i++)
                {
                    Assert.Equal(9, map.GetTile(4, i));
                    Assert.Equal(9, map.GetTile(i, 4));
                }
            }
        }

        [Fact]
        public void OrthoCameraMatricesMapTheViewBoxAndBack()
        {
            OrthoCameraObject cam = new OrthoCameraObject();
            cam.left = -160; cam.right = 160; cam.top = 90; cam.bottom = -90;
            TransformObject at = null;
            cam.CreateKid<TransformObject>(ref at);
            // The kid transform puts the camera at (100, 50), and the camera's Loop then builds
            // its matrices from it.
            at.mat.Trans(100, 50, 0);
            cam.Loop(16);

            // 80 right of and 45 above the camera, between near -1 and far -1000
            Vec3 clip = cam.projview_matrix.Project(new Vec3(180, 95, -10));
            AssertNear(new Vec3(0.5f, 0.5f, -1f + 2f * 9f / 999f), clip);
            AssertNear(new Vec3(180, 95, -10), cam.iprojview_matrix.Project(clip));
            // A point on the camera's axis at the far plane maps to z = 1.
            AssertNear(new Vec3(0, 0, 1), cam.projview_matrix.Project(new Vec3(100, 50, -1000)));

            // in a*b, b acts first
            Mat4x4 t = new Mat4x4(), s = new Mat4x4(), r = new Mat4x4();
            t.Trans(10, 0, 0);
            s.Scale(new Vec3(2, 3, 4));
            r.Rot(new Vec3(0.3f, 0.2f, 0.5f), eRotOrder.ZYX);
            // t * s scales (1, 2, 3) to (2, 6, 12) and then adds 10 to x. s * t first moves it to
            // (11, 2, 3) and then scales it to (22, 6, 12).
            AssertNear(new Vec3(12, 6, 12), (t * s).Project(new Vec3(1, 2, 3)));
            AssertNear(new Vec3(22, 6, 12), (s * t).Project(new Vec3(1, 2, 3)));

            Mat4x4 m = t * r * s, inv = new Mat4x4();
            m.Inverse(inv, new Mat3x3());
            Mat4x4 id = inv * m;
            // In the 16-element array, the indices where i % 5 == 0 (0, 5, 10, 15) are the
            // diagonal, which must be 1. All the others must be 0.
            for (int i = 0; i < 16; i++)
                Assert.True(Math.Abs(id.matrix[i] - (i % 5 == 0 ? 1f : 0f)) < 1e-5f, "element " + i);
        }

        /// <summary>
        /// Compares each component within 1e-3 and prints both vectors when they differ.
        /// </summary>
        static void AssertNear(Vec3 expected, Vec3 actual)
        {
            Assert.True(Math.Abs(expected.x - actual.x) < 1e-3f && Math.Abs(expected.y - actual.y) < 1e-3f
                && Math.Abs(expected.z - actual.z) < 1e-3f,
                "expected " + expected.x + "," + expected.y + "," + expected.z + " got " + actual.x + "," + actual.y + "," + actual.z);
        }
    }
}
