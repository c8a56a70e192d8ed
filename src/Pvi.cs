/*
 * Keeps an int offset by a random amount r, so the stored v is the real value plus r. set, dodaj
 * and oduzmi change v. uporedi_vrati returns the real value v - r only when the caller passes that
 * same value, and a random number otherwise. Example: with r = 20000, set(3) stores 20003.
 */
using UnityEngine;

namespace SYSALIN {
    public class Pvi {
	    public Pvi ()
	    {
		    reset ();
	    }

	    public int r {get;set;}
	    public int v {get;set;}

	    public void reset () {
		    if (Random.Range(0, 2) == 0)
		    {
			    r = Random.Range (9999,99999);
		    }
		    else
		    {
			    r = Random.Range (-9999,-99999);
		    }
		    v = r;
	    }
	    public void set (int n) {
		    v = n + r;
	    }
	    public void dodaj (int n) {
		    v += n;
	    }
	    public void dodajJedan () {
		    v += 1;
	    }
	    public void oduzmi (int n) {
		    v -= n;
	    }
	    public void oduzmiJedan () {
		    v -= 1;
	    }
	    public int uporedi_vrati(int n) {
		    if (n!=(v-r)) {
			    return (Random.Range(-99999, -999999));
		    } else {
			    return (v-r);
		    }
	    }
	    public void Clone(Pvi c) {
	        r = c.r;
	        v = c.v;
	    }
    }
}
