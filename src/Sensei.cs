/*
 * Keeps child sprite and particle renderers layered relative to parentRenderer. Each child's
 * starting sortingOrder is stored as an offset and reapplied on top of the parent's order whenever
 * that order changes.
 */
using UnityEngine;

public class Sensei : MonoBehaviour
{
	private struct SpritesOrder
	{
		public SpriteRenderer sprite;
		public int order;
	}

	private struct ParticleSpritesOrder
	{
		public ParticleSystemRenderer sprite;
		public int order;
	}
	[HideInInspector]
	public LayerOrganizer layerOrganizer;
	private int _oldOrder;
	public SpriteRenderer parentRenderer;

	private SpritesOrder[] _sprites;
	private ParticleSpritesOrder[] _particleSprites;

	void Awake ()
	{
		SpriteRenderer[] children = transform.GetComponentsInChildren<SpriteRenderer> ();
		_sprites = new SpritesOrder[children.Length];
		ParticleSystemRenderer[] particlechildren = transform.GetComponentsInChildren<ParticleSystemRenderer> ();
		_particleSprites = new ParticleSpritesOrder[particlechildren.Length];
		int i = 0;
		foreach (SpriteRenderer child in children) {
			_sprites [i].sprite = children [i];
			_sprites [i].order = children [i].sortingOrder;
			i++;
		}
		i = 0;
		foreach (ParticleSystemRenderer child in particlechildren) {
			_particleSprites [i].sprite = particlechildren [i];
			_particleSprites [i].order = particlechildren [i].sortingOrder;
			i++;
		}
	}

	void Update ()
	{
		// Work is skipped while the parent order is unchanged, and _oldOrder starts at 0, matching
		// the children's stored orders. Example: a child stored at 2, under a parent moved to 5,
		// gets 7.
		if (parentRenderer.sortingOrder == _oldOrder) {
			return;
		}
		_oldOrder = parentRenderer.sortingOrder;
		foreach (SpritesOrder sO in _sprites) {
			sO.sprite.sortingOrder = sO.order + _oldOrder;
		}
		_oldOrder = parentRenderer.sortingOrder;
		foreach (ParticleSpritesOrder sO in _particleSprites) {
			sO.sprite.sortingOrder = sO.order + _oldOrder;
		}
	}
}
