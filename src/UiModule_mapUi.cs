/*
 * Defines the shared base for map overlay widgets, which holds a camera, a canvas and a visibility
 * flag behind virtual Update, SetVisible and Destroy hooks. It also provides array extensions that
 * forward each hook to every element in order.
 */
using UnityEngine;

public class UiModule_mapUi {
	public Camera camera;
	public Canvas canvas;
	protected bool isVisible;
	public UiModule_mapUi(){
	}
	virtual public void Destroy(){}
	virtual public void Update(){}
	virtual public void SetVisible(bool isVisible){
		this.isVisible = isVisible;
	}
	/// <summary>
	/// Factory signature used by Create, which receives the element index and its argument and
	/// returns the built item.
	/// </summary>
	public delegate T DoCreate<T,Y>(int idx, Y argument);
}
public static class UiModule_mapUi_ArrayExtentions
{
	/// <summary>
	/// Loop counter shared by the three forwarding methods, each of which resets it to zero before
	/// looping.
	/// </summary>
	static int i = 0;
	public static void Update(this UiModule_mapUi[] items){
		i=0;
		while(i<items.Length){
			items[i].Update();
			++i;
		}
	}
	public static void SetVisible(this UiModule_mapUi[] items, bool isVisible){
		i=0;
		while(i<items.Length){
			items[i].SetVisible(isVisible);
			++i;
		}
	}
	public static void Destroy(this UiModule_mapUi[] items){
		i=0;
		while(i<items.Length){
			items[i].Destroy();
			++i;
		}
	}
	public static T[] Create<T, Y>(this UiModule_mapUi[] items, UiModule_mapUi.DoCreate<T,Y> DoCreate, Y[] paramters)
	{
		T[] array = new T[paramters.Length];
		for(int i = 0; i < paramters.Length; i++)
		{
			array[i] = DoCreate(i,paramters[i]);
		}
		return array;
	}
}
