  /*
   * Squashes a UI element while it is pressed and springs it back with a damped bounce on release.
   * The pointer events only set a target, clickPower. Update moves scaleNum, a percent offset from
   * scale 1, and writes it to x and y every frame, with no time scaling.
   */
  using UnityEngine;
  using UnityEngine.EventSystems;
  using UnityEngine.UI;

  public class ElasticButton : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
      // 弹力按钮系数
      public float PowerMax = 25; //按下程度
      public float Friction = 0.6f; //摩擦系数
      public float Coefficient = 2f; //弹力系数 

      // 法线状态放大比例
      private float NormalScale;
      // 缩放比例
      private float scaleNum;
      private float clickPower;
      private float speed;

      public void OnPointerDown(PointerEventData eventData)
      {
          // With PowerMax at 25 the target is -25, which means 75% scale.
          clickPower = -PowerMax;
      }

      public void OnPointerUp(PointerEventData eventData)
      {
          clickPower = 0;
      }

      public void OnPointerExit(PointerEventData eventData)
      {
          clickPower = 0;
      }

      protected override void OnEnable()
      {
          base.OnEnable();
          clickPower = 0;
          speed = 0;
          scaleNum = NormalScale;
          Vector3 rlt = transform.localScale;
          rlt.x = 1 + scaleNum * 0.01f;
          rlt.y = 1 + scaleNum * 0.01f;
          transform.localScale = rlt;
      }

      void Update()
      {
          if (clickPower == 0)
          {
              float a = -Coefficient * scaleNum;
              speed += a;

              if (Mathf.Abs(a) < 1 && Mathf.Abs(speed) < 1)
              {
                  scaleNum = NormalScale;
              }
              else
              {
                  // Speed is cut by Friction whenever the next step would cross zero. Starting
                  // from -25 after release, speed becomes 50 and is cut to 30, so scaleNum lands
                  // at 5.
                  if ((scaleNum < 0) == (scaleNum + speed > 0))
                      speed = speed * Friction;
                  scaleNum += speed;
              }
          }
          else
          {
              // While pressed, scaleNum moves toward the target by at most 10 per frame: 0, -10,
              // -20, -25.
              if (clickPower - scaleNum > 10)
                  scaleNum += 10;
              else if (clickPower - scaleNum < -10)
                  scaleNum -= 10;
              else
                  scaleNum = clickPower;
          }

          Vector3 rlt = transform.localScale;
          rlt.x = 1 + scaleNum * 0.01f;
          rlt.y = 1 + scaleNum * 0.01f;
          transform.localScale = rlt;
      }

}
