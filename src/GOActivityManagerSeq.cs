using UnityEngine;
using System.Collections;

namespace SYSALIN {
/// <summary>
/// Plays queued activities one at a time; each waits its own pause measured from when it was
/// dequeued, and the component removes itself once the queue is empty.
/// </summary>
public class GOActivityManagerSeq : MonoBehaviour
{
	private Queue data = new Queue();

	private GOActivityData curData;
	private float startTime;
	
	private bool fetchNext;
	
	// Pomocne varijable

	GOActivityData tmpd;

	GameObject tmpgo;
	GOActivity tmpa;

	/// <summary>
	/// May be called as soon as the component is added: the queue is created with it.
	/// </summary>
	public void Add(GOActivityData data)
	{
		this.data.Enqueue(data);
	}

	void Start() 
	{
		fetchNext = true;
		startTime = 0.0f;

		switch(Gameplay.curLevel)
		{
			case 1:
				break;
		}

	}

	void Update() 
	{
		if(fetchNext)
		{
			// An empty queue at fetch time ends the sequence, so activities added later are never
			// seen.
			if(data.Count == 0)
			{
				Destroy(this);
				return;
			}

			fetchNext = false;
			
			tmpd = (GOActivityData)(data.Dequeue());
			startTime = Time.time;
		}

		 // pause is counted from dequeue, not from the previous activity's end, so a pause of 0
		 // fires on the same frame.
		 if(Time.time - startTime >= tmpd.pause)
		 {
			 // Izvrši funkciju klase GOActivity

			 tmpgo = (GameObject)(Pool.pools[Pool.ACTIVITIES_IDX].pool.Pop());

			 // assert: tmpgo != null

			 tmpa = tmpgo.GetComponent<GOActivity>();
			 tmpa.data = tmpd;
			 tmpa.init();
			 
			 tmpgo.SetActive(true);

			 fetchNext = true;
		 }
	}
}

}
