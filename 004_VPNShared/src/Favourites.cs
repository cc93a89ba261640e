/*
 * Keeps the user's favourite cities as a list of names, saved to favs.jdat in the app data
 * directory through Loadable. Add, Remove, CityIsFavourite and Update take a private lock around
 * the list. Add and Remove call SaveInstanceAsync and raise CityAdded or CityRemoved, while Update
 * replaces the whole list, saves synchronously and raises Updated. FavouriteCities maps the names
 * back to VPNCity objects through ServerList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Linq;
using Utilizr;
using Utilizr.Logging;

namespace VPNShared
{	
	public class Favourites : Loadable<Favourites>
	{
		public List<string> CityNames { get; set; } = new List<string>();
		public Favourites()
		{
		}

		/// <summary>
		/// Non-public, so Json.NET leaves it out of the saved data; guards CityNames.
		/// </summary>
		object LOCK = new object();

		public event FavouriteCityDelegate CityAdded;
		public event FavouriteCityDelegate CityRemoved;
		public event EventHandler Updated;

		[JsonIgnore]
		public IEnumerable<VPNCity> FavouriteCities
		{
			get
			{
				lock(LOCK)
				{
					return ServerList.Instance.GetCitiesByNames(CityNames);
				}
			}
		}

		public void Add(VPNCity city)
		{
			lock(LOCK)
			{
				if(CityNames == null)
				{
					CityNames = new List<string>();
				}

				if(!CityNames.Contains(city.City))
				{
					CityNames.Add(city.City);
				}

				// Raised even when the city was already present, and inside the lock, so handlers
				// run while it is held.
				OnCityAdded(city);

				SaveInstanceAsync(null);
			}
		}

		public void Remove(VPNCity city)
		{
			lock(LOCK)
			{
				// Removes every entry with that name; the event and save happen after the lock is
				// released.
				CityNames.RemoveAll(i => i == city.City);
			}

			OnCityRemoved(city);
			SaveInstanceAsync(null);
		}

		public bool CityIsFavourite(VPNCity city)
		{
			lock(LOCK)
			{
				return CityNames != null && CityNames.Contains(city.City);
			}
		}

		protected virtual void OnCityAdded(VPNCity city)
		{
			if(CityAdded == null)
			{
				return;
			}
			CityAdded.Invoke(this, city);
		}

		protected virtual void OnCityRemoved(VPNCity city)
		{
			if(CityRemoved == null)
			{
				return;
			}
			CityRemoved.Invoke(this, city);
		}

		public void Update(string[] cities)
		{			
			lock(LOCK)
			{
				if(CityNames == null)
				{
					CityNames = new List<string>();
				}
				// Duplicates are dropped while copying, e.g. Paris, Paris, Oslo is stored as
				// Paris, Oslo.
				CityNames.Clear();

				foreach(var city in cities)
				{
					if(CityNames.Contains(city))
					{
						continue;
					}

					CityNames.Add(city);
				}
			}

			SaveInstance();

			OnUpdated();
		}

		protected virtual void OnUpdated()
		{
			if(Updated == null)
			{
				return;
			}
			Updated(this, new EventArgs());
		}


		/// <summary>
		/// Both steps return their input unchanged.
		/// </summary>
		protected override string CustomDesializeStep(string source)
		{
			return source;
		}

		protected override string CustomSerializeStep(string source)
		{
			return source;
		}

		protected override string getLoadPath()
		{
			return System.IO.Path.Combine(Utilizr.Info.AppInfo.DataDirectory, "favs.jdat");
		}
	}
}
