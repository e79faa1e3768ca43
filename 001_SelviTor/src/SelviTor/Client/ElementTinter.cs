/*
 * Colors a GameObject's material, Trail, SpriteRenderer, UI Image and UI Text by game element,
 * each part switched on by its own flag. Tint(Elements) looks the element up in ElementColors and,
 * failing that, asks the battle engine or metagame for the parent HeroElement's element.
 * Tint(Color) then forces Alpha and writes the color to every enabled part. Tint(Elements) does
 * nothing until isInited is set, either by Start finding a parent HeroElement or by Init, and
 * LateUpdate can replay the last color each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using SelviTor.Engine;
using SelviTor.Utility;
using DarkTonic.MasterAudio;

namespace SelviTor.Client
{
	public class ElementTinter : MonoBehaviour
	{
		[System.Serializable]
		public class ElementColor
		{
			public string Name;
			public Elements Element;
			public Color Color;

			public ElementColor(Elements element, Color color)
			{
				Element = element;
				Color = color;
				Name = element.ToString();
			}
		}

		HeroElement heroElement;

		/// <summary>
		/// Each Tint* property caches its component on first set and, when switched on, retints at
		/// once through Tint(), which does nothing while isInited is false.
		/// </summary>
		[ExposeProperty]
		public bool TintRenderer
		{
			get { return tintRenderer; }
			set {
				if (renderer == null)
				{
					renderer = GetComponent<Renderer>();
				}
				tintRenderer = value;
				if(tintRenderer)
                {
					Tint();
                }
			}
		}

		[SerializeField]
		bool tintRenderer = false;
		Renderer renderer;
		Material materialClone;

		[ExposeProperty]
		public bool TintTrailRenderer
		{
			get { return tintTrailRenderer; }
			set {
				if (trailRenderer == null)
				{
					trailRenderer = GetComponent<Trail>();
				}
				tintTrailRenderer = value;
				if (tintTrailRenderer)
				{
					Tint();
				}
			}
		}
		[SerializeField]
		bool tintTrailRenderer = false;
		Trail trailRenderer;

		[ExposeProperty]
		public bool TintSpriteRenderer
		{
			get { return tintSpriteRenderer; }
			set {
				if (spriteRenderer == null)
				{
					spriteRenderer = GetComponent<SpriteRenderer>();
				}
				tintSpriteRenderer = value;
				if (tintSpriteRenderer)
				{
					Tint();
				}
			}
		}
		[SerializeField]
		bool tintSpriteRenderer = false;
		SpriteRenderer spriteRenderer;

		[ExposeProperty]
		public bool TintImage
		{
			get { return tintImage; }
			set {
				if (image == null)
				{
					image = GetComponent<Image>();
				}
				tintImage = value;
				if (tintImage)
				{
					Tint();
				}
			}
		}
		[SerializeField]
		bool tintImage = false;
		Image image;

		[ExposeProperty]
		public bool TintText
		{
			get { return tintText; }
			set
			{
				if (text == null)
				{
					text = GetComponent<Text>();
				}
				tintText = value;
				if (tintText)
				{
					Tint();
				}
			}
		}
		[SerializeField]
		bool tintText = false;
		Text text;

		/// <summary>
		/// Lookup table for Tint(Elements); if one element has several entries the last one wins,
		/// because the search never stops at the first match.
		/// </summary>
		public ElementColor[] ElementColors = new ElementColor[]
		{
			new ElementColor(Elements.Fire, new Color32(255, 0, 0, 255)),
			new ElementColor(Elements.Water, Color.blue),
			new ElementColor(Elements.Nature, Color.green),
			new ElementColor(Elements.Light, Color.yellow),
			new ElementColor(Elements.Dark, Color.magenta)
		};

		public string MaterialColorName = "_Color";

		/// <summary>
		/// Replaces the alpha of every color given to Tint(Color); Alpha 0.5 turns opaque red into
		/// half-transparent red.
		/// </summary>
		public float Alpha = 1f;

		ClientHandler clientHandler { get { return ClientHandler.Instance; } }

		public bool TintEveryFrame = false;

		Color currentColor = Color.white;

		// Use this for initialization
		bool isInited;
		void Start()
		{
			if (isInited)
			{
				return;
			}

			// isInited is set only when a parent HeroElement exists; otherwise the Tint() below
			// returns at once and nothing is colored until Init is called.
			heroElement = transform.GetComponentInParent<HeroElement>();
			if(heroElement != null)
            {
				isInited = true;
            }

			if (TintRenderer)
			{
				renderer = GetComponent<Renderer>();
			}
			if (TintSpriteRenderer)
			{
				spriteRenderer = GetComponent<SpriteRenderer>();
			}
			if (TintImage)
			{
				image = GetComponent<Image>();
			}
			if (TintText)
			{
				text = GetComponent<Text>();
			}
			Tint();

		}

		/// <summary>
		/// Marks the tinter ready without needing a parent HeroElement, so a later Start returns
		/// early.
		/// </summary>
		public void Init(Elements element)
        {
			isInited = true;
			Tint(element);
		}

		public void Init(Color color)
		{
			isInited = true;
			Tint(color);
		}

		/// <summary>
		/// The default ElementColors has no Elements.None entry, so with that table this falls
		/// through to the actor's own element.
		/// </summary>
		public void Tint()
		{
			Tint(Elements.None);
		}

		public void Tint(Elements element)
		{
			if(!isInited)
            {
				return;
            }

			var color = Color.white;
			var success = false;
			foreach (ElementColor ec in ElementColors)
			{
				if (ec.Element == element)
				{
					color = ec.Color;
					success = true;
				}
			}
			// Fallback: the element recorded for the parent HeroElement.
			if (!success)
			{
				success = GetElementColorFromActor(ref color);
			}
			if(!success)
            {
                // Names the parent HeroElement when there is one, else the element asked for.
                ClientHandler.LogError(this, "Couldn't find proper color for element {0}!",
					heroElement != null ? (object)heroElement : element);
			}

			// Applied even when nothing matched, so the parts turn white (with Alpha) after the
			// error is logged.
			Tint(color);
		}

		public void Tint(Color color)
		{
			color.a = Alpha;
			currentColor = color;

			if (TintRenderer)
			{
				if (renderer == null)
				{
					renderer = GetComponent<Renderer>();
				}
				// The renderer's material is copied once and the copy assigned back, so later
				// calls only set MaterialColorName on that copy.
				if (materialClone == null)
				{
					materialClone = new Material(renderer.material);
					renderer.material = materialClone;
				}
				materialClone.SetColor(MaterialColorName, color);
			}
			if (TintTrailRenderer)
			{
				if (trailRenderer == null)
				{
					trailRenderer = GetComponent<Trail>();
				}
				trailRenderer.colors[0] = color;
			}
			if (TintSpriteRenderer)
			{
				if (spriteRenderer == null)
				{
					spriteRenderer = GetComponent<SpriteRenderer>();
				}
				spriteRenderer.color = color;
			}
			if (TintImage)
			{
				if (image == null)
				{
					image = GetComponent<Image>();
				}
				image.color = color;
			}
			if (TintText)
			{
				if (text == null)
				{
					text = GetComponent<Text>();
				}
				text.color = color;
			}
		}

		/// <summary>
		/// Compares each ElementColors entry with the HeroElement's element, asked of the battle
		/// engine by battle Id for a BattleHero or BattleMonster and of the metagame by HeroId
		/// otherwise. The last matching entry's color is written; with no HeroElement or no match,
		/// color is untouched and false is returned.
		/// </summary>
		bool GetElementColorFromActor(ref Color color)
		{
			var success = false;

			if (heroElement != null)
			{
				foreach (ElementColor ec in ElementColors)
				{

					var b = clientHandler.BattleClient;
					var g = clientHandler.GameEngine;
					var mg = g.Metagame;

					if (heroElement is SelviTor.Client.Battle.BattleHero)
					{
						if (b.BattleEngine.GetHeroElements(((SelviTor.Client.Battle.BattleHero)heroElement).Id) == ec.Element)
						{
							color = ec.Color;
							success = true;
						}
					}
					else if (heroElement is SelviTor.Client.Battle.BattleMonster)
					{
						if (b.BattleEngine.GetMonsterElements(((SelviTor.Client.Battle.BattleMonster)heroElement).Id) == ec.Element)
						{
							color = ec.Color;
							success = true;
						}
					}
					else if (mg.GetHeroElements(heroElement.HeroId) == ec.Element)
					{
						color = ec.Color;
						success = true;
					}
				}
			}

			return success;
		}

		public void LateUpdate()
		{
			if (TintEveryFrame)
			{
				Tint(currentColor);
			}
		}
	}
}
