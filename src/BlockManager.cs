/*
 * Drives one wandering object inside the bounds held by PlayerController.instance. After SetTag
 * gives it a tag and seed string, Update raises it for bornTimer seconds, then alternates between
 * straight bouncing moves and timed turns toward each new heading. Speeds and pause lengths come
 * from GlobalHelper.RandomXXHashGetCodeFloat2 applied to strings built from the level seeds, the
 * tag and a move counter. Setting itemStatus to -1 starts a staged exit: a pause, a lift to local
 * y 8, then a three-second move to stickDeadPos before the object is destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class BlockManager : MonoBehaviour {

    /// <summary>
    /// Values above -1 mean active; -1 starts the exit, and -2, -3 and -4 are its later stages.
    /// </summary>
    public int itemStatus = 0;
    public int itemType = 0;
    public int itemSubType = 0;
    /// <summary>
    /// Stays -1 until SetTag, and Update does not move the block before then.
    /// </summary>
    int itemTag = -1;

    public int itemActionDiretion = 1;
    public float itemActionSpeed = 1;

    /// <summary>
    /// Counts down to the next new move while active, and is reused as the stage timer during the
    /// exit.
    /// </summary>
    public float itemActionTimer = 0;
    public float itemActionChangeMin = 5;
    public float itemActionChangeMax = 10;

    public GameObject statusShield;

    public Vector3 moveSpeedMin = new Vector3(1.5f , 0 , 1.5f);
    public Vector3 moveSpeedMax = new Vector3(5f , 1.5f , 5f);
    public Vector3 moveSpeedNow = new Vector3(0 , 0 , 0);
    /// <summary>
    /// Feeds the seed strings so each move draws fresh values; the first move skips the gradual
    /// turn.
    /// </summary>
    public int moveMakeTimes = 0;

    public Vector3 moveTurnSpeed = Vector3.zero;
    public float moveTurnTimer = 0;

    //產生時動畫
    public int bornStatus = 0;
    /// <summary>
    /// Seconds spent rising at 3 units per second, so the default 1 lifts the block about 3 units.
    /// </summary>
    public float bornTimer = 1;

    public string itemSeeds = string.Empty;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Bounds, offsets and seeds all come from the player, so nothing runs until it exists.
        if (PlayerController.instance == null) {
            return;
        }

        if (itemType == 0) {
            //一般遊戲模式 方塊產生
            if (itemTag > -1 && itemStatus > -1) {
                if (bornStatus != 10) {
                    var tmpPos = transform.localPosition;
                    if (bornStatus == 0) {
                        bornTimer -= Time.deltaTime;
                        if (bornTimer <= 0) {
                            bornStatus = 10;
                        }
                        else {
                            tmpPos.y += Time.deltaTime * 3;
                            transform.localPosition = tmpPos;
                        }
                    }
                }
                else {
                    // While a turn is in progress the block rotates in place and does not
                    // translate.
                    if (moveTurnTimer > 0) {
                        //旋轉 移動中
                        var tmpTime = Time.deltaTime;
                        // Clamps the last frame's step so the rotation does not overshoot the
                        // target angle.
                        if (tmpTime > moveTurnTimer) {
                            tmpTime = moveTurnTimer;
                        }
                        transform.localEulerAngles += moveTurnSpeed * tmpTime;
                        moveTurnTimer -= Time.deltaTime;
                    }
                    else {
                        //一般移動
                        if (itemActionTimer <= 0) {
                            // MakeMove adds the new interval to the timer rather than replacing
                            // it, so any negative remainder carries over.
                            MakeMove(1);

                        }
                        else {
                            itemActionTimer -= Time.deltaTime;
                        }

                        var tmpPos = transform.localPosition;

                        var tmpPos2 = tmpPos + moveSpeedNow * Time.deltaTime;
                        var tmpSpeed = moveSpeedNow;
                        // The next position is predicted first, and any axis that would touch or
                        // cross a bound has its speed reversed.
                        if (tmpPos2.x <= PlayerController.instance.stickMinPos.x || tmpPos2.x >= PlayerController.instance.stickMaxPos.x) {
                            moveSpeedNow.x *= -1;
                        }
                        if (tmpPos2.y <= PlayerController.instance.stickMinPos.y || tmpPos2.y >= PlayerController.instance.stickMaxPos.y) {
                            moveSpeedNow.y *= -1;
                        }
                        if (tmpPos2.z <= PlayerController.instance.stickMinPos.z || tmpPos2.z >= PlayerController.instance.stickMaxPos.z) {
                            moveSpeedNow.z *= -1;
                        }

                        // Recomputed with the reversed speeds so the block stays inside the
                        // bounds.
                        tmpPos2 = tmpPos + moveSpeedNow * Time.deltaTime;
                        transform.localPosition = tmpPos2;

                        //產生歐拉角
                        if (tmpSpeed != moveSpeedNow) {
                            // Only a bounce triggers a turn, aimed at the point five seconds ahead
                            // on the new heading.
                            MakeTurnPos(tmpPos2 + PlayerController.instance.stickWorldPosOffset + moveSpeedNow * 5);
                        }
                    }
                }

            }
            else if (itemStatus == -1) {
                itemActionTimer = 0;
                itemStatus = -2;
            }
            else if (itemStatus == -2) {
                itemActionTimer += Time.deltaTime;
                if (itemActionTimer >= 0.25f) {
                    itemStatus = -3;
                    itemActionTimer = 0;
                    // Lifts the block to local y 8 over 0.25 seconds.
                    transform.DOLocalMoveY(8 , 0.25f);
                }


            }
            else if (itemStatus == -3) {
                itemActionTimer += Time.deltaTime;
                if (itemActionTimer >= 0.25f) {
                    // Finishes the lift tween immediately so LookAt and the final move start from
                    // y 8.
                    transform.DOComplete();
                    transform.LookAt(PlayerController.instance.stickDeadPos);
                    transform.DOMove(PlayerController.instance.stickDeadPos , 3);
                    // The destroy delay matches the three-second move.
                    Destroy(gameObject , 3);
                    itemStatus = -4;
                }

            }
        }

    }

    public void SetTag(int mId) {
        itemTag = mId;
        // The seed string combines the level seeds with the tag, so each tag gets its own
        // sequence.
        itemSeeds = PlayerController.instance.levelSeeds + " Stick Tag Seeds " + mId.ToString();
    }

    //設置 立即 轉眼 mPos
    public void MakeTurnPos(Vector3 mPos) {
        // LookAt is used only to find the target angles; MakeTurn then restores these original
        // angles.
        Vector3 tOrgLocal = transform.localEulerAngles;
        transform.LookAt(mPos);
        Vector3 tmpRota = transform.localEulerAngles;
        MakeTurn(tOrgLocal , tmpRota);
    }
    public void MakeTurn(Vector3 mPos , Vector3 mPos2) {
        var tmpPos2 = mPos2;
        // DeltaAngle gives the shortest signed difference per axis, within -180 to 180.
        tmpPos2.x = Mathf.DeltaAngle(mPos.x , mPos2.x);
        tmpPos2.y = Mathf.DeltaAngle(mPos.y , mPos2.y);
        tmpPos2.z = Mathf.DeltaAngle(mPos.z , mPos2.z);
        var tmpNum = Mathf.Abs(tmpPos2.x) + Mathf.Abs(tmpPos2.y) + Mathf.Abs(tmpPos2.z);
        // Turns at 90 degrees per second, clamped to 0.25 to 3 seconds. For example, deltas of (0,
        // 135, 0) take 1.5 seconds, while a total of 10 degrees takes 0.25.
        float tmpTime = tmpNum / 90;

        if (tmpTime > 3) {
            tmpTime = 3;
        }
        else if (tmpTime < 0.25f) {
            tmpTime = 0.25f;
        }

        moveTurnSpeed = tmpPos2 / tmpTime;
        moveTurnTimer = tmpTime;
        transform.localEulerAngles = mPos;
    }
    public void MakeMove(int mAddTimer = 0) {
        // Does nothing once the exit has started.
        if (itemStatus > -1) {
            if (mAddTimer == 1) {
                // With the defaults, this adds a pause between 5 and 10 seconds.
                itemActionTimer += GlobalHelper.RandomXXHashGetCodeFloat2(itemSeeds + " itemActionTimer " + moveMakeTimes.ToString() , itemActionChangeMin , itemActionChangeMax , 100000);
            }
            moveMakeTimes++;
            var tmpSeeds = itemSeeds + " make move " + moveMakeTimes.ToString();
            moveSpeedNow.x = GlobalHelper.RandomXXHashGetCodeFloat2(tmpSeeds + " x " , moveSpeedMin.x , moveSpeedMax.x , 100000);
            // The sign comes from the parity of the speed in thousandths: 2.346 gives 2346, which
            // is even, so the speed becomes -2.346.
            if (Mathf.RoundToInt(moveSpeedNow.x * 1000) % 2 == 0) {
                moveSpeedNow.x *= -1;
            }
            moveSpeedNow.y = GlobalHelper.RandomXXHashGetCodeFloat2(tmpSeeds + " y " , moveSpeedMin.y , moveSpeedMax.y , 100000);
            if (Mathf.RoundToInt(moveSpeedNow.y * 1000) % 2 == 0) {
                moveSpeedNow.y *= -1;
            }
            moveSpeedNow.z = GlobalHelper.RandomXXHashGetCodeFloat2(tmpSeeds + " z " , moveSpeedMin.z , moveSpeedMax.z , 100000);
            if (Mathf.RoundToInt(moveSpeedNow.z * 1000) % 2 == 0) {
                moveSpeedNow.z *= -1;
            }
            //方塊OFFSET
            var tmpPos2 = transform.localPosition + PlayerController.instance.stickWorldPosOffset + moveSpeedNow * 5;

            if (moveMakeTimes > 1) {
                //第1次不轉眼
                MakeTurnPos(tmpPos2);
            }
            else {
                // The first move snaps to its heading instead of turning gradually.
                transform.LookAt(tmpPos2);
            }
        }

    }

    //碰撞 忽略
    private void OnCollisionEnter(Collision mHit) {
        // After first contact, the two colliders pass through each other from then on.
        Physics.IgnoreCollision(mHit.gameObject.GetComponent<Collider>() , GetComponent<Collider>());
    }
}
