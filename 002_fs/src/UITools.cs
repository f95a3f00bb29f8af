using UnityEngine;

namespace fs
{
	public static class UITools 
	{
		public static void SetItemTexture(UITexture t, InventoryItem item)
		{
			SetItemTexture(t, item == null ? null : item.info);
		}

		public static void SetItemTexture(UITexture t, ItemInfo itemInfo)
		{
			if (t == null)
				return;

			if (itemInfo == null)
			{
				t.mainTexture = null;
			}
			else
			{
				t.mainTexture = itemInfo.atlas;
				t.uvRect = itemInfo.atlasCoords;
			}
		}

		// Возвращает позицию мыши в пикселях в подходящем для NGUI формате.
		public static Vector3 GetNGUIMousePosition()
		{
			Vector3 pos = Input.mousePosition;
			// Both axes use yScale, matching the NGUI layout fixed at 1200 px height.
			pos.x /= UIManager.yScale;
			pos.y /= UIManager.yScale;
			return pos;
		}

		// Переводит позицию в пикселях в подходящую для NGUI.
		public static Vector3 GetNGUIPositionOnScreen(Vector3 pos)
		{
			pos.x /= UIManager.yScale;
			pos.y /= UIManager.yScale;
			return pos;
		}

		public static Vector3 GetRealScreenPosFromNGUI(Vector3 nguiPos)
		{
			nguiPos.x *= UIManager.yScale;
			nguiPos.y *= UIManager.yScale;
			return nguiPos;
		}

		// Устанавливает виджет в позицию мыши.
		public static void SetAtMousePosition(UIWidget w)
		{
			if (w == null)
				return;

			Vector3 pos = GetNGUIMousePosition();
			// Z comes from the widget so only the screen position changes.
			pos.z = w.transform.localPosition.z; // сохранение Z
			w.transform.localPosition = pos;
		}

		// Меняет степень непрозрачности цвета c на opacity.
		public static Color ChangeColorOpacity(Color c, float opacity)
		{
			return new Color(c.r, c.g, c.b, Mathf.Clamp01(opacity));
		}

		// Установка всех кнопок, привязанных к объекту, в выключенное или включеннсое состояние.
		public static void SetAllButtonsState(GameObject go, bool enabled)
		{
			if (go == null)
				return;

			UIButton[] buttons = go.GetComponents<UIButton>();
			if (buttons.Length == 0)
				return;

			// Установка состояния кнопок
			for (int i = 0; i < buttons.Length; i++)
			{
				// Only buttons on this object are changed, not those on children.
				buttons[i].SetState(enabled ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled, false);
			}

			// Установка состояния коллайдера
			if (go.GetComponent<Collider>() != null && go.GetComponent<Collider>().enabled != enabled)
			{
				go.GetComponent<Collider>().enabled = enabled;
			}
		}

		public static int GetPopupSelectedIndex(UIPopupList p)
		{
			if (p == null)
				return -1;

			for (int i = 0; i < p.items.Count; i++)
			{
				// Returns the first item equal to the value, or -1 if none matches.
				if (p.items[i] == p.value)
				{
					return i;
				}
			}

			return -1;
		}

		// Ищет компонент ВВЕРХ по контейнерам от выбранного объекта.
		public static T FindComponentUpwards<T>(Transform t) where T : Component
		{
			if (t == null)
				return null;

			T c = t.GetComponent<T>();
			// Starts at t itself and climbs to the root; null if no ancestor has the component.
			while (c == null && t.parent != null)
			{
				t = t.parent;
				c = t.GetComponent<T>();
			}

			return c;
		}

		// Ищет на объекте и в его детях компонент.
		public static T FindComponentInObject<T>(Transform t) where T : Component
		{
			if (t == null)
				return null;

			T c = t.GetComponent<T>();

			if (c == null)
			{
				c = t.GetComponentInChildren<T>();
			}

			return c;
		}

		// Поместить виджет в центр экрана.
		public static void CenterOnScreen(UIWidget w)
		{
			if (w == null)
				return;

			// Pivot offsets shift the position so the widget's middle lands at screen centre
			// whatever its pivot.
			float xOffset = w.pivotOffset.x - 0.5f;
			float yOffset = 0.5f - w.pivotOffset.y;

			w.transform.localPosition = new Vector3(UIManager.nguiWidth  / 2 + w.width * xOffset,
			                                        UIManager.nguiHeight / 2 - w.height * yOffset,
			                                        w.transform.localPosition.z);
		}

		// Поместить виджет на розетку мыши (достаточно только ссылки на размм виджета).
		public static void SetOnMouse(UIWidget w)
		{
			if (w == null)
				return;

			Vector3 pos = Control.isJoystick ? VirtualCursor.position : GetNGUIMousePosition();

			// Near the bottom the widget opens upward from the cursor, otherwise downward; near
			// the right edge it flips to the left.
			if (pos.y < w.height)
			{
				pos.y += w.height * w.pivotOffset.y;
			}
			else
			{
				pos.y -= w.height * (1.0f - w.pivotOffset.y);
			}

			if (pos.x + w.width > UIManager.nguiWidth)
			{
				pos.x -= w.width * (1.0f - w.pivotOffset.x);
			}
			else
			{
				pos.x += w.width * w.pivotOffset.x;
			}

			// На родительский объект:
			if (w.parent != null)
			{
				UIWidget pw; // parent
				if ((pw = w.parent.GetComponent<UIWidget>()) != null)
				{
					pos.x -= pw.width  * pw.pivotOffset.x;
					pos.y -= pw.height * pw.pivotOffset.y;
				}
			}

			w.transform.localPosition = pos;
		}

		public static string AddZeroes(int id, int length)
		{
			string s = id.ToString();
			// Pads on the left only; longer numbers are left as they are, e.g. 7 with length 3
			// gives "007".
			while (s.Length < length)
				s = "0" + s;

			return s;
		}

		public static GameObject AddChild(GameObject parent, GameObject prefab, bool useParentLayer)
		{
			GameObject go = GameObject.Instantiate(prefab) as GameObject;

			// Transform is reset only when a parent is given; otherwise the copy stays at the
			// root.
			if (go != null && parent != null)
			{
				Transform t = go.transform;
				t.parent = parent.transform;
				t.localPosition = Vector3.zero;
				t.localRotation = Quaternion.identity;
				t.localScale = Vector3.one;

				if (useParentLayer)
				{
					go.layer = parent.layer;
				}
			}

			return go;
		}

		// Создает копию префаба и помещает ее на объект parent,
		//	занимая всю область объекта, на котором висит скрипт.
		public static T AddChild<T>(GameObject parent, T prefab) where T : Component
		{
			if (parent == null || prefab == null)
				return null;

			GameObject go = NGUITools.AddChild(parent, prefab.gameObject);
			return go.GetComponent<T>();
		}

		public static T AddChild<T>(GameObject parent, T prefab, bool useParentLayer) where T : Component
		{
			if (parent == null || prefab == null)
				return null;

			GameObject go = AddChild(parent, prefab.gameObject, useParentLayer);
			return go.GetComponent<T>();
		}

		public static bool CheckInUseDistance(Entity target)
		{
			if (target == null || Player.instance == null)
				return false;

			// Если дистанция до тру центра объекта меньше дистанции использования => можно взаимодействовать:
			if (Vector3.Distance(target.center, Player.instance.center) <= Consts.C_MAX_USE_TARGET_DISTANCE)
				return true;			
			// Либо пытаемся проверить дистанцию относительно Collider'а объекта:
			else
				return target.collider != null && Vector3.Distance(target.collider.ClosestPointOnBounds(Player.instance.center), Player.instance.center) <= Consts.C_MAX_USE_TARGET_DISTANCE;
		}
	}
}
