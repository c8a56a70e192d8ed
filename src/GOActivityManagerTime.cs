using UnityEngine;
using System.Collections;

namespace SYSALIN {
//// Struktura - tzv. simple classes/records:
// { momentInTime:float, activitiesData:Queue }
public class GOActivityDataTime
{
	public float momentInTime;
	public Queue activitiesData;
	
	public GOActivityDataTime()
	{
		// Inicijaliziraj svoja polja

		activitiesData = new Queue();
	}
}


//// Klasa GOActivityManagerTime:
// - Predstavlja "scedular" koji ide kroz implicitnu listu vremenski sekvenciranih aktivnosti,
//   te na odgovarajuće trenutke u vremenu izvodi definirane aktivnosti.
public class GOActivityManagerTime : MonoBehaviour
{
	// Popis aktivnosti, sortiran po vremenu
	float curTimePosition = -1.0f; 
	private Queue data = new Queue();
	

	private float startTime;
	
	private GOActivityData curData;
	
	private bool fetchNext;
	
	// Pomocne varijable

	GOActivityData tmpd;
	GOActivityDataTime tmpdt;
	Queue tmpq;

	GameObject tmpgo;
	GOActivity tmpa;

	public void Add(float momentInTime, GOActivityData data)
	{
		// A new group is opened only when the time differs from the last one added, so a time that
		// repeats after another value starts a second group.
		if(momentInTime != curTimePosition)
		{
			tmpdt = new GOActivityDataTime();

			tmpdt.momentInTime = momentInTime;
			
			this.data.Enqueue(tmpdt);

			curTimePosition = momentInTime;
		}
		
		// tmpdt is the group opened most recently; the first Add always opens one because
		// curTimePosition begins at -1.
		tmpdt.activitiesData.Enqueue(data);
	}

	void Start() 
	{
		// All moments are offsets from Start, so an Add at 7.5 fires 7.5 s after the component
		// starts, not after the previous group.
		startTime = Time.time;
		fetchNext = true;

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
			if(data.Count == 0)
			{
				Destroy(this);
				return;
			}

			fetchNext = false;
			
			tmpdt = (GOActivityDataTime)(data.Dequeue());
			curTimePosition = tmpdt.momentInTime;
			tmpq = tmpdt.activitiesData;
		}

		 // Every activity in a group is launched on the same frame.
		 if(Time.time - startTime >= curTimePosition)
		 {
			 // Izvrši funkciju klase GOActivity

			 while(tmpq.Count > 0)
			 {
				 tmpd = (GOActivityData)(tmpq.Dequeue());

				 tmpgo = (GameObject)(Pool.pools[Pool.ACTIVITIES_IDX].pool.Pop());

				 // assert: tmpgo != null

				 tmpa = tmpgo.GetComponent<GOActivity>();
				 tmpa.data = tmpd;
				 tmpa.init();
				 
				 tmpgo.SetActive(true);
			 }
			 
			 fetchNext = true;
		 }
	}
}

}
