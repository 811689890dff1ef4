/*
 * Draws a ribbon behind a target transform. Each UpdateTrail call, made by another script after
 * Play, stores the target's position, rotation and accumulated time in a ring buffer and drops
 * samples older than config_.time. It then rewrites the vertex data of a strip mesh whose
 * triangles were fixed once in Awake. Width, colour and the v texture coordinate all follow each
 * sample's age, and at most twenty samples are drawn.
 */
using UnityEngine;

public class RealTrailRenderer : MonoBehaviour
{
	/// <summary>
	/// Ring buffer capacity; the start index and the new-element index both wrap modulo this size.
	/// </summary>
	private const int trailSize_ = 1000;
	[System.Serializable]
	public class RealTrailRendererConfig
	{
		public float time = 0.2f;
		public float startWidth = 0.5f;
		public float endWidth = 1f;
		/// <summary>
		/// CreateMesh reads indices 0 to 4, so at least five colours are needed.
		/// </summary>
		public Color[] colors = new Color[5];
		public Vector3 targetPosition_;
		public float minVertexDistance = 0.5f;
		public Material material_;
	}
	
	public RealTrailRendererConfig config_;
	/// <summary>
	/// Squared so that spacing tests can compare squared lengths.
	/// </summary>
	private float minVertexDistanceSqr;
	public Transform target_;

	private MeshRenderer meshRenderer;
	private MeshFilter meshFilter;
	private Mesh mesh;
	
	private Vector3[] vertices_;
	private int[] triangles_;
	private Vector2[] uv_;
	private Vector3[] normals_;
	private Color[] colors_;

	struct TrailElement
	{
		public Vector3 position_;
		public Quaternion rotation_;
		public float time_;
	}
	private TrailElement[] trailList_ = new TrailElement[trailSize_];
	private int trailStart_;
	private int trailLength_;
	private float activeTime_;
	private bool isPlaying_;

	// For incresing performance name space for triangulation
	static private int trailNumberMax_ = 20;
	/// <summary>
	/// Twenty samples give forty vertices, two per sample, and 19 quads of six indices, 114 in all.
	/// </summary>
	static private int verticesNumberMax_ = trailNumberMax_ * 2;
	static private int trianglesNumberMax_ = (trailNumberMax_ - 1) * 6;

	//*********************************************************************
	void Awake()
	{
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if(meshRenderer == null)
		{
			gameObject.AddComponent<MeshRenderer>();
			meshRenderer = gameObject.GetComponent<MeshRenderer>();
		}

		meshFilter = gameObject.GetComponent<MeshFilter>();
		if(meshFilter == null)
		{
			gameObject.AddComponent<MeshFilter>();
			meshFilter = gameObject.GetComponent<MeshFilter>();
		}
		
		mesh = meshFilter.mesh;
		
		vertices_ = new Vector3[verticesNumberMax_];
		triangles_ = new int[trianglesNumberMax_];
		uv_ = new Vector2[verticesNumberMax_];
		normals_ = new Vector3[verticesNumberMax_];
		colors_ = new Color[verticesNumberMax_];
		
		int index = 0;
		// Each quad joins one sample pair to the next; at t 0 the triangles are 0,1,2 and 3,2,1,
		// and the last quad ends on vertex 39.
		for(int t=0;t<trianglesNumberMax_;t += 6)
		{
			triangles_[t] = index;
			triangles_[t+1] = index+1;
			triangles_[t+2] = index+2;
			
			triangles_[t+3] = index+3;
			triangles_[t+4] = index+2;
			triangles_[t+5] = index+1;
			
			index +=2;
		}
		// Even vertices form the left edge with u 0, odd ones the right edge with u 1; v is set
		// later from the sample's age.
		for(int n=0;n<verticesNumberMax_;n+=2)
		{
			uv_[n].x = 0;
			uv_[n+1].x = 1;
		}
		
		mesh.vertices = vertices_;
		mesh.triangles = triangles_;
		mesh.uv = uv_;

		ResetTrail();
	}
	
	//*********************************************************************
	/// <summary>
	/// Resets the trail and recreates the mesh.
	/// </summary>
	public void ResetTrail()
	{
		activeTime_ = 0;
		
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if(meshRenderer != null)
		{
			meshRenderer.material = config_.material_;
		}

		minVertexDistanceSqr = config_.minVertexDistance * config_.minVertexDistance;
		
		trailStart_ = 0;
		trailLength_ = 0;
		
		CreateMesh();
	}
	
	//*********************************************************************
	public void Play()
	{
		isPlaying_ = true;
	}
	
	//*********************************************************************
	public void Stop()
	{
		isPlaying_ = false;
	}
	
	//*********************************************************************
	/// <summary>
	/// Updates the trail and the mesh.
	/// </summary>
	/// <param name="_time">The update tick time.</param>
	public void UpdateTrail(float _time)
	{
		if (!isPlaying_)
		{
			return;
		}

		if (_time <= 0)
		{
			return;
		}

		activeTime_ += _time;
		
		AddTrail(_time);
		
		CreateMesh();
	}
	
	//*********************************************************************
	/// <summary>
	/// Removes old trails and adds the new one to the trail array.
	/// </summary>
	void AddTrail(float _time)
	{
		// Samples run oldest first from trailStart_, so expiry only has to advance the start.
		while(trailLength_ > 0)
		{
			if(activeTime_ - trailList_[trailStart_].time_ > config_.time)
			{
				trailStart_ = (trailStart_+1)%trailSize_;
				trailLength_--;
			}
			else
			{
				break;
			}
		}
		
		TrailElement element;
		element.time_ = activeTime_;
		element.position_ = target_.position;
		element.rotation_ = target_.rotation;
		
		// The slot after the newest sample, wrapping around: a start of 998 and a length of 5 give
		// slot 3.
		int indexOfTheNewTrailElement = (trailStart_+trailLength_)%trailSize_;
		
		trailList_[indexOfTheNewTrailElement] = element;
		
		trailLength_++;
	} 
	
	//*********************************************************************
	/// <summary>
	/// Creates the mesh.
	/// </summary>
	void CreateMesh()
	{
		int elementCount = 0;

		Vector3 p1 = Vector3.zero;
		
		Vector3 normal;
		Vector3 tangent;
		Quaternion rotation;
		float widthScale;
		float a;
		Color color = Color.white;
		Vector3 lastPosition = Vector3.zero;

		// Walks from the newest sample to the oldest, so the first vertex pair sits at the target.
		for(int i = trailLength_-1;i >= 0;i--) 
		{
			int index = (trailStart_+i)%trailSize_;

			//Show last and first tail position always, otherwise skip a few
			if(i != 0 && i != trailLength_-1) 
			{
				// The distance is measured to the last drawn sample, so a run of close samples
				// collapses into one.
				if(Vector3.SqrMagnitude(trailList_[index].position_ - lastPosition) <= minVertexDistanceSqr)
				{
					//Skip this mesh because it is too close to the last one.
					continue; 
				}
			}

			// Age as a fraction of config_.time: 0 for this tick's sample and about 1 for the
			// oldest kept, which is forced to exactly 1 so that the tail gets endWidth and
			// colors[4].
			a = (activeTime_ - trailList_[index].time_) / config_.time;

			if(i == 0)
			{
				a = 1;	//Fix trail position lag problem
			}

			//Width of trail as determined by start and end value.
			widthScale = (config_.startWidth * (1-a) + config_.endWidth * a);
			
			//Color as determined by start and end values
			if(a < 0.25f) 
			{
				float cValue = a * 4;
				color = config_.colors[0] * (1-cValue) + config_.colors[1] * cValue;
			} 
			else if(a < 0.5f) 
			{
				float cValue = (a - 0.25f) * 4;
				color = config_.colors[1] * (1-cValue) + config_.colors[2] * cValue;
			} 
			else if(a < 0.75f) 
			{
				// For example, a of 0.6 gives cValue 0.4, so the colour is 0.6 of colors[2] plus
				// 0.4 of colors[3].
				float cValue = (a - 0.5f) * 4;
				color = config_.colors[2] * (1-cValue) + config_.colors[3] * cValue;
			} 
			else 
			{
				float cValue = (a - 0.75f) * 4;
				color = config_.colors[3] * (1-cValue) + config_.colors[4] * cValue;
			}
			
			rotation = trailList_[index].rotation_;
			normal = rotation * Vector3.up;
			tangent = rotation * Vector3.right;

			//Fill arrays
			vertices_[elementCount] = trailList_[index].position_ - (tangent * widthScale);
			normals_[elementCount] = normal;
			uv_[elementCount].y = a;
			colors_[elementCount] = color;
			elementCount++;
			
			p1 = trailList_[index].position_ + (tangent * widthScale);
			vertices_[elementCount] = p1;
			normals_[elementCount] = normal;
			uv_[elementCount].y = a;
			colors_[elementCount] = color;
			elementCount ++;
			
			lastPosition = trailList_[index].position_;
			
			if(elementCount >= verticesNumberMax_)
			{
				break;
			}
		}
		
		//There isn't always this amount of positions. 
		{
			// Unused vertices are collapsed onto the last right-edge point so their triangles have
			// no area.
			for(int i = elementCount;i < verticesNumberMax_;i++)
			{
				vertices_[i] = p1;
			}
		}

		mesh.vertices = vertices_;			
		mesh.normals = normals_;			
		mesh.uv = uv_;						
		mesh.colors = colors_;
		// The bounds are rebuilt to follow the moved vertices.
		mesh.RecalculateBounds();
	}
}
