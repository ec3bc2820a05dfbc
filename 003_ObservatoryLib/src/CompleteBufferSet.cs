/*
 * Combines a screen-level and a world-level buffer set that share one character bitmap source, and
 * forwards each release, ownership, render and frame call to both under one lock. Full rendering
 * initializes the character source with the renderer first, then draws the world set, then the
 * screen set.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
	public class CompleteBufferSet : IVaoCacheGroup, IRenderAll
	{
		public const int OrderedLayer = 1;
		public const int UnorderedLayer = 0;

		public ScreenBufferSet Screen;
		public WorldBufferSet World;

		/// <summary>
		/// Guards both sets together, so a forwarded call acts on the screen and world sets as one
		/// step.
		/// </summary>
		object _Baton = new object();

		public CompleteBufferSet()
		{
			// Field initializers run before the constructor body, so both sets receive the same
			// CharSource instance.
			Screen = new ScreenBufferSet(CharSource);
			World = new WorldBufferSet(CharSource);
		}

		CharBitmapSource CharSource = new CharBitmapSource();

		public void ReleaseItem(Name id)
		{
			lock(_Baton)
			{
				Screen.ReleaseItem(id);
				World.ReleaseItem(id);
			}
		}

		public void ReleaseItemsByOwner(Guid id)
		{
			lock(_Baton)
			{
				Screen.ReleaseItemsByOwner(id);
				World.ReleaseItemsByOwner(id);
			}
		}

		public void SwitchOwners(Guid oldOwner, Guid newOwner)
		{
			lock(_Baton)
			{
				Screen.SwitchOwners(oldOwner, newOwner);
				World.SwitchOwners(oldOwner, newOwner);
			}
		}

		public void Clear()
		{
			lock(_Baton)
			{
				Screen.Clear();
				World.Clear();
			}
		}

		public void RenderAll(IRenderer renderer)
		{
			lock(_Baton)
			{
				// Initialized before either set draws, so character items in both sets can rely on
				// it.
				CharSource.Init(renderer);
				World.RenderAll(renderer);
				Screen.RenderAll(renderer);
			}
		}

		public void RenderItem(IRenderer renderer, Name id)
		{
			lock(_Baton)
			{
				int j;
				// An id may be held by both sets, and each set that holds it renders it; the out
				// index is discarded.
				if(Screen.ContainsItem(id, out j))
				{
					Screen.RenderItem(renderer, id);
				}
				if(World.ContainsItem(id, out j))
				{
					World.RenderItem(renderer, id);
				}
			}
		}

		public void RenderItemsByOwner(IRenderer renderer, Guid id)
		{
			lock(_Baton)
			{
				Screen.RenderItemsByOwner(renderer, id);
				World.RenderItemsByOwner(renderer, id);
			}
		}

		public bool ContainsItem(Name id)
		{
			int j;
			return Screen.ContainsItem(id, out j) || World.ContainsItem(id, out j);
		}

		public bool ContainsItemsByOwner(Guid id)
		{
			lock(_Baton)
			{
				return Screen.ContainsItemsByOwner(id) || World.ContainsItemsByOwner(id);
			}
		}

		public void FinalizeFrame()
		{
			lock(_Baton)
			{
				Screen.FinalizeFrame();
				World.FinalizeFrame();
			}
		}
	}

}
