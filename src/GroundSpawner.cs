/*
 * Builds one stretch of ground: a single physics body covering its whole length, plus visual tiles
 * and background decorations that are placed left to right over several calls. The constructor
 * creates a solid polygon body or a line body, each one unit wide, and stretches it to the
 * requested length. Each Spawn call places one tile, advancing spawnLength until it reaches
 * length. IncreaseLength widens the body on the right and, once the ground exceeds LIMIT_LENGTH,
 * drops already-spawned length from the left. Unspawn releases the body only after the list of
 * spawned tiles is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundSpawner
{
    /// <summary>
    /// Once the ground is longer than this, IncreaseLength cuts already-spawned length off the left
    /// so the body never covers more than 200 units.
    /// </summary>
    private const int LIMIT_LENGTH = 200;

    // base values
    private static readonly string[] GroundDecorationNames = new string[]
    {
        "SmallDeco", "MediumDeco", "LargeDeco"
    };

    /// <summary>
    /// Relative weights for the decoration names at the same index: small 3, medium 2, large 1.
    /// </summary>
    private static readonly float[] GroundDecorationChooseValues = new float[]
    {
        3, 2, 1
    };

    /// <summary>
    /// Extra spacing added after a decoration of the same index, before the random global gap.
    /// </summary>
    private static readonly float[] GroundDecorationOffsets = new float[]
    {
        2, 4, 6
    };

    private static readonly int[] GroundMidLengths = new int[]
    {
        1, 2, 4, 6,
    };

    private static readonly float[] GroundMidChooseValues = new float[]
    {
        1, 4, 8, 8
    };

    /// <summary>
    /// Running sums of GroundMidChooseValues, so entry i is the total weight of mid tiles 0 to i.
    /// </summary>
    private static readonly float[] GroundMidTotalChooseValues = new float[]
    {
        1, 1 + 4, 1 + 4 + 8, 1 + 4 + 8 + 8
    };

    /// <summary>
    /// A draw between 6 and 7 passes every bucket in Spawn and keeps iDeco at 0, the small
    /// decoration.
    /// </summary>
    private const float GroundDecorationTotalChooseValue = 7;
    private const float GroundDecorationMinGlobalOffset = 4;
    private const float GroundDecorationMaxGlobalOffset = 8;
    private const float GroundDecorationBoundOffset = 3;

    // derived values
    public static readonly int[] GroundLengths = new int[]
    {
        2, 2, 3, 1, 2, 4, 6
    };

    /// <summary>
    /// Added to left + spawnLength to place each tile; mid and full tiles sit at half their length,
    /// the left end at its right edge and the right end at its left edge.
    /// </summary>
    public static readonly float[] GroundPivotOffsets = new float[]
    {
        2, 0, 1.5f, 0.5f, 1, 2, 3
    };

    private static readonly string[] SolidGroundNames = new string[]
    {
        "GroundLeft", "GroundRight", "GroundFull", "GroundMid1_2", "GroundMid", "GroundMid2", "GroundMid3"
    };

    private static readonly string[] LineGroundNames = new string[]
    {
        "PlatformLeft", "PlatformRight", "PlatformFull", "PlatformMid1_2", "PlatformMid", "PlatformMid2", "PlatformMid3"
    };

    private const float SolidGroundRadius = 0.25f;

    /// <summary>
    /// Corners of a one-unit-wide, ten-unit-deep block, each moved inward by SolidGroundRadius so
    /// the rounded polygon still reaches the block's outline.
    /// </summary>
    private static readonly Vector2[] SolidCollisionPoints = new Vector2[]
    {
        new Vector2(0.7f, -10) + SolidGroundRadius * (new Vector2(1, 1)), 
        new Vector2(0.3f, -10) + SolidGroundRadius * (new Vector2(-1, 1)),
        new Vector2(1, 0) + SolidGroundRadius * (new Vector2(-1, -1)),
        new Vector2(0, 0) + SolidGroundRadius * (new Vector2(1, -1)),
    };

    /// <summary>
    /// Per-point multipliers for UpdatePointWithOffsets: the points paired with Vector2.right move
    /// as the length changes, and the others stay fixed.
    /// </summary>
    private static readonly Vector2[] SolidCollisionPointRightOffsets = new Vector2[]
    {
        Vector2.zero, Vector2.right, Vector2.right, Vector2.zero
    };

    private static readonly Vector2[] LineCollisionPoints = new Vector2[]
    {
        new Vector2(0, 0), new Vector2(1, 0)
    };

    private static readonly Vector2[] LineCollisionPointRightOffsets = new Vector2[]
    {
        Vector2.zero, Vector2.right
    };

    int length;
    int bodyType;
    int displayType;

    RALNELIO.Body body;
    LinkedList<LevelObject> groundObjects;

    // positions
    UnityEngine.Vector2 position;
    float left, right;
    /// <summary>
    /// spawnLength is measured from left and is always a whole number of units, because it only
    /// changes by GroundLengths entries or by the trim amount.
    /// </summary>
    int spawnLength; // already spawn length, l=[left .. right], s=[left .. spawnLength)

    float nextDecorationOffset;

    // constructors
    public GroundSpawner(Vector2 position, int length, int bodyType, int displayType)
    {
        this.position = position;
        this.length = length;
        this.bodyType = bodyType;
        this.displayType = displayType;

        // A solid body is always displayed with the solid tile set, whatever displayType was
        // requested.
        if (bodyType == 0)
            this.displayType = 0;

        groundObjects = new LinkedList<LevelObject>();
        body = Game.Instance.GetBody();
        body.Setup();
        body.SetUserData(this);
        body.SetUseCCD(true);
        body.SetCategory((uint)CollisionCategories.GROUND);
        body.SetMask((uint)CollisionCategories.PLAYER | (uint)CollisionCategories.MONSTER | (uint)CollisionCategories.HARMFUL_ERUPTION | (uint)CollisionCategories.USABLE_ROCKET | (uint)CollisionCategories.BULLET_WALL);

        RALNELIO.Shape shape = Game.Instance.GetShape();
        if (bodyType == 0)
        {
            shape.SetupPoly(SolidCollisionPoints, SolidGroundRadius);
            // The shapes are built one unit wide, so moving the right-side points by length - 1
            // units stretches them to the full length; IncreaseLength later uses the same call
            // with +value and -value.
            shape.UpdatePointWithOffsets(SolidCollisionPointRightOffsets, length - 1);
        }
        else
        {
            shape.SetupLine(LineCollisionPoints[0], LineCollisionPoints[1], true);
            shape.UpdatePointWithOffsets(LineCollisionPointRightOffsets, length - 1);
        }
        body.AddShape(shape);
        body.Init(position);
        Game.Instance.AddBody(body);

        this.left = position.x;
        this.right = left + length;

        spawnLength = 0;

        // The first decoration is placed between 3 and 7 units from the left edge.
        nextDecorationOffset = GroundDecorationBoundOffset + Random.Range(0, GroundDecorationMaxGlobalOffset - GroundDecorationMinGlobalOffset);
    }

    public float GetSpawnLeftBound()
    {
        // The x position where the next tile starts. It is unchanged by a trim, because left grows
        // by exactly the amount spawnLength shrinks.
        return left + spawnLength;
    }

    public float GetLeft()
    {
        return left;
    }

    public float GetRight()
    {
        return right;
    }

    public float GetY()
    {
        return position.y;
    }

    public int GetBodyType()
    {
        return bodyType;
    }

    public int GetDisplayType()
    {
        return displayType;
    }

    public void IncreaseLength(int value)
    {
        this.length += value;
        this.right = left + length;

        RALNELIO.Shape shape = body.GetShape(0);
        if (bodyType == 0)
        {
            shape.UpdatePointWithOffsets(SolidCollisionPointRightOffsets, value);
        }
        else
        {
            shape.UpdatePointWithOffsets(LineCollisionPointRightOffsets, value);
        }

        // A trim only happens once the part to be removed is already spawned. Example: length 195
        // and spawnLength 190, then IncreaseLength(10) gives 205; the trim removes 5, leaving
        // length 200, left moved 5 to the right and spawnLength 185.
        if (length > LIMIT_LENGTH && spawnLength >= length - LIMIT_LENGTH)
        {
            value = length - LIMIT_LENGTH;
            length = LIMIT_LENGTH;
            left = right - length;
            position.x = left;
            spawnLength -= value;

            if (bodyType == 0)
            {
                // The right-side points move back by the trimmed amount while the body moves right
                // by the same amount, so the right edge stays where it was.
                shape.UpdatePointWithOffsets(SolidCollisionPointRightOffsets, -value);
            }
            else
            {
                shape.UpdatePointWithOffsets(SolidCollisionPointRightOffsets, -value);
            }

            body.SetPosition(position);
        }

        Game.Instance.RefreshBody(body);
    }

    public bool Spawn()
    {
        if (spawnLength < length)
        {
            int groundIndex = -1;
            int remainLength = length - spawnLength;
            // The first tile is the full three-unit piece when exactly 3 units remain, and the
            // two-unit left end when more remain. With 2 or fewer, groundIndex stays -1 and
            // nothing is placed.
            if (spawnLength == 0) // left case
            {
                if (remainLength == 3) // len=3 -> rl
                    groundIndex = 2; // len=3
                else {
                    if (remainLength > 2) groundIndex = 0; // ll
                }
            }
            else {
                if (remainLength == 2) // m=2 -> rl
                    groundIndex = 1;
                else {
                    if (remainLength > 2) {
                        // Two units are held back for the right end, and i becomes the longest mid
                        // piece that fits. Example: 8 remaining becomes 6, i = 3 and the total
                        // weight is 21; a draw of 10 subtracts 1 and 4, lands in bucket 2 and
                        // gives groundIndex 5, a four-unit piece.
                        remainLength -= 2;
                        int i = GroundMidLengths.Length - 1;
                        for (; GroundMidLengths[i] > remainLength; --i)
                            ;
                        float totalValue = GroundMidTotalChooseValues[i];
                        float v = Random.Range(0, totalValue);
                        int index = 0;
                        for (int j = 0; j <= i; ++j)
                        {
                            // The 1e-5 tolerance puts a draw exactly on a boundary into the
                            // earlier bucket, so a draw equal to the total still selects the last
                            // allowed bucket.
                            if (v < GroundMidChooseValues[j] + 1e-5f)
                            {
                                index = j;
                                break;
                            }
                            v -= GroundMidChooseValues[j];
                        }
                        groundIndex = index + 3;
                    }
                }
            }
            // When no tile fits, such as 1 unit left in the mid phase, the call reports the ground
            // as finished without placing anything.
            if (groundIndex == -1)
                return true;
            string name = displayType == 0 ? SolidGroundNames[groundIndex] : LineGroundNames[groundIndex];
            Vector2 spawnPoint = position;
            spawnPoint.x += spawnLength + GroundPivotOffsets[groundIndex];
            spawnLength += GroundLengths[groundIndex];

            int decoOption = GraphicProfiler.GetGameOption(GraphicProfiler.GameOption.DECORATION_LEVEL);
            if (decoOption > 0)
            {
                // Only decoration points inside the already-spawned part are placed, and never
                // within 3 units of the right end. Each placement moves the next point on by the
                // size spacing plus a random 4 to 8 units.
                while (spawnLength > nextDecorationOffset && nextDecorationOffset < length - GroundDecorationBoundOffset)
                {
                    float decorationValue = Random.Range(0, GroundDecorationTotalChooseValue);
                    int iDeco = 0;
                    for (int i = 0; i < GroundDecorationNames.Length; ++i)
                    {
                        if (decorationValue < GroundDecorationChooseValues[i] + 1e-5f)
                        {
                            iDeco = i;
                            break;
                        }
                        decorationValue -= GroundDecorationChooseValues[i];
                    }

                    string decoPath = GroundDecorationNames[iDeco];

                    Vector2 decoPoint = position;
                    decoPoint.x += nextDecorationOffset;

                    ObjectSpawner.Instance.SpawnLevelObject(decoPath, decoPoint, 0, Vector2.one, (int)SortingLayerID.BACKGROUND, null);

                    nextDecorationOffset += GroundDecorationOffsets[iDeco] + Random.Range(GroundDecorationMinGlobalOffset, GroundDecorationMaxGlobalOffset);
                }
            }

            LevelObject newGround = ObjectSpawner.Instance.SpawnLevelObject(name, spawnPoint, 0, Vector2.one, bodyType == 0 ? (int)SortingLayerID.GROUND : (int)SortingLayerID.BACKGROUND, null);
            // The list node is handed to the tile; Unspawn keeps the body alive while this list
            // holds any tile.
            newGround.AddLink(groundObjects.AddLast(newGround));
            // Returns true once the last tile fills the length, so callers can stop calling Spawn.
            return spawnLength == length;
        }

        return true;
    }

    public bool Unspawn()
    {
        if (groundObjects.Count > 0)
            return false;

        Game.Instance.RemoveBody(body);
        body = null;

        return true;
    }
}
