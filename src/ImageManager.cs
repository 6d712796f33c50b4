/*
 * Downloads and caches the sprites for each route object in a list that runs parallel to
 * RouteManager's route objects. GetImages decides whether an object needs a full download, needs
 * only its missing slots filled, or is already complete, and then runs GetImagesAsync.
 * GetImagesAsync starts one ApiInterface image request for each empty slot and shows the loading
 * screen while there is media. The request callbacks update shared completed and failed counters,
 * which WaitForDownloadFinish polls every frame. GetImage and GetImageCount read the cache and
 * default to the selected object; SortedImage pairs a downloaded texture with its target slot.
 */
using API;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ImageManager : Singleton<ImageManager>
{
    /// <summary>
    /// Index i holds the cached sprites for route object i; an empty list is rebuilt by Init on the
    /// next download.
    /// </summary>
    public List<RouteObject> objects = new List<RouteObject>();

    /// <summary>
    /// These counters belong to the manager, not to one object, so the finish check assumes only
    /// one download batch runs at a time.
    /// </summary>
    private int completedDownloads;
    private int failedDownloads;

    protected ImageManager() { }

    private void Init()
    {
        // Creates one blank RouteObject per route object, so that any valid object index can be
        // assigned later.
        this.objects = Singleton<RouteManager>.Instance.data.GameRoute.Objects.Select(item => new RouteObject()).ToList();
    }

    public IEnumerator GetImages(int objectIndex, Action callback)
    {
        this.completedDownloads = 0;
        if (this.objects == null || this.objects.Count == 0)
        {
            Init();
        }

        // With no cached sprites the object gets a fresh download; otherwise only a partly filled
        // array is resumed, and a complete one skips straight to the callback.
        if (this.objects[objectIndex] == null || this.objects[objectIndex].IsEmpty()
            || this.objects[objectIndex].sprites == null || this.objects[objectIndex].sprites.Length == 0)
        {
            yield return StartCoroutine(GetImagesAsync(objectIndex));
        }
        else
        {
            // Example: 5 media items with 3 non-null sprites gives 3 < 5, so the existing
            // RouteObject is passed in and only the 2 empty slots are requested.
            if(GetDownloadedImagesCount(this.objects[objectIndex].sprites) < Singleton<RouteManager>.Instance.data.GameRoute.Objects[objectIndex].Media.Count)
            {
                yield return StartCoroutine(GetImagesAsync(objectIndex, this.objects[objectIndex]));
            }
        }

        callback?.Invoke();
    }

    public IEnumerator GetImagesAsync(int objectIndex, RouteObject objectData = null)
    {
        List<TeamsDTO.MediaDTO> imagesArray = Singleton<RouteManager>.Instance.data.GameRoute.Objects[objectIndex].Media;
        if(objectData == null)
        {
            objectData = new RouteObject
            {
                sprites = new Sprite[imagesArray.Count]
            };
            // A fresh array starts the count at zero, while a resumed one counts its already
            // filled slots toward the finish target.
            this.completedDownloads = 0;
        } 
        else
        {
            this.completedDownloads = GetDownloadedImagesCount(objectData.sprites);
        }

        this.failedDownloads = 0;
        if (imagesArray.Count > 0)
        {
            Singleton<NavigationManager>.Instance.Load(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
            foreach (var image in imagesArray)
            {
                // OrderColumn is 1-based and must lie between 1 and the media count: OrderColumn 3
                // fills slot 2, and a value outside that range overflows the array.
                if (objectData.sprites[image.OrderColumn - 1] == null)
                {
                    StartCoroutine(Singleton<ApiInterface>.Instance.GetImage(image.URL, image.OrderColumn - 1,
                        (sortedImage) =>
                        {
                            // The sprite lands in the slot carried back by SortedImage, not in the
                            // order in which the responses arrive.
                            objectData.sprites[sortedImage.sortIndex] = sortedImage.GetImage();
                            this.completedDownloads++;
                        },
                        (fData) =>
                        {
                            Connection.ConnectionCheck.OnFailure(fData, () =>
                            {
                                // Failures lower the finish target instead of counting as
                                // completed, so the wait still ends when some images never arrive.
                                this.failedDownloads++;
                            }, false);
                        }));
                }
            }
        }

        // The object is stored only after the wait, so readers never see a half-filled array while
        // this batch runs.
        yield return StartCoroutine(WaitForDownloadFinish(objectIndex));
        
        // The list may have been cleared while waiting, so it is rebuilt before the slot is
        // assigned.
        if(this.objects == null || this.objects.Count == 0)
        {
            Init();
        }
        this.objects[objectIndex] = objectData;

        // The filled object is the coroutine's final value, which a caller driving the enumerator
        // directly can read from Current.
        yield return objectData;
    }

    private int GetDownloadedImagesCount(Sprite[] sprites)
    {
        return sprites.Count(sprite => sprite != null);
    }

    private IEnumerator WaitForDownloadFinish(int objectIndex)
    {
        // Polls once per frame; with no media the target is zero and the loop exits at once.
        while (CheckIfFinished(objectIndex) == false)
        {
            yield return new WaitForEndOfFrame();
        }
        Singleton<NavigationManager>.Instance.Unload(Singleton<NavigationManager>.Instance.Screens.LoadingScreen);
    }

    private bool CheckIfFinished(int objectIndex)
    {
        // Finished counts against the media of the object being loaded.
        int maxDownloads = Singleton<RouteManager>.Instance.GetObjectDTO(objectIndex).Media.Count - this.failedDownloads;
        // Example: 5 media items, 2 already cached and 1 failure gives a target of 4, which is
        // reached after 2 of the 3 new requests succeed.
        return this.completedDownloads >= maxDownloads;
    }

    /// <summary>
    /// Returns null when the object is not loaded or the slot is still empty; imageIndex must lie
    /// within the sprites array.
    /// </summary>
    public Sprite GetImage(int imageIndex, int objectIndex = -1)
    {
        if (objectIndex == -1)
        {
            objectIndex = Singleton<RouteManager>.Instance.selectedObjectIndex;
        }

        // Checking the list length first keeps an object index past the cache from throwing.
        if (this.objects.Count <= objectIndex || this.objects[objectIndex] == null || this.objects[objectIndex].IsEmpty() 
            || this.objects[objectIndex].sprites == null || this.objects[objectIndex].sprites.Length == 0 
            || this.objects[objectIndex].sprites[imageIndex] == null)
        {
            return null;
        }
        return this.objects[objectIndex].sprites[imageIndex];
    }
    /// <summary>
    /// Returns the slot count, including empty slots, or -1 when nothing is cached; objectIndex
    /// must lie within a non-empty list.
    /// </summary>
    public int GetImageCount(int objectIndex = -1)
    {
        if (objectIndex == -1)
        {
            objectIndex = Singleton<RouteManager>.Instance.selectedObjectIndex;
        }

        if (this.objects != null && this.objects.Count != 0)
        {
            if (this.objects[objectIndex] == null || this.objects[objectIndex].IsEmpty() || this.objects[objectIndex].sprites == null)
            {
                return -1;
            }
            return this.objects[objectIndex].sprites.Length;
        }
        // Nothing loaded yet, or cleared.
        return -1;
    }
    public void ClearImages()
    {
        // After clearing, the next GetImages call rebuilds the list through Init.
        this.objects.Clear();
    }
}

/// <summary>
/// Carries a downloaded texture together with the sprite array slot it belongs to.
/// </summary>
public class SortedImage
{
    private Texture texture;
    public int sortIndex;

    public SortedImage() { }
    public SortedImage(Texture tex, int index)
    {
        this.texture = tex;
        this.sortIndex = index;
    }

    public Sprite GetImage()
    {
        // The texture must be a Texture2D; each call creates a new sprite that covers the whole
        // texture with a centered pivot.
        return Sprite.Create((Texture2D)this.texture,
            new Rect(0, 0, this.texture.width, this.texture.height),
            new Vector2(0.5f, 0.5f));
    }
}
