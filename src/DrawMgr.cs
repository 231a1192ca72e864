using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns overlay shapes into DrawNodes: for every shape of a set and every section of its draw
/// record, one path (the shape's outline in world space, or its local space under a parent) and
/// one pooled DrawNode that builds its mesh. The DrawState keeps the nodes from one Draw to the
/// next; extra nodes are despawned. Materials are shared per material, texture and solidity.
/// </summary>
public class DrawMgr : KTSingletonSpawned<DrawMgr>
{
	public const float kLobHeightCoef = 0.25f;
	public const int kLobResolution = 16;

	readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();

	public void Draw(DrawShapeSet shapeSet, ProtoDraw draw, ref DrawState state)
	{
		Draw(shapeSet, draw, ref state, transform);
	}

	public void Draw(DrawShapeSet shapeSet, ProtoDraw draw, ref DrawState state, Transform parent)
	{
		if (state == null)
		{
			state = new DrawState();
		}
		int count = 0;
		foreach (DrawShape shape in shapeSet.Shapes)
		{
			foreach (ProtoDraw.Section section in draw.Sections)
			{
				while (state.Paths.Count <= count)
				{
					state.Paths.Add(new DrawPath());
				}
				DrawPath path = state.Paths[count];
				GenPath(shape, section, path);

				if (state.DrawNodes.Count <= count || state.DrawNodes[count] == null)
				{
					PoolRef<DrawNode> spawned = PoolsManager.Instance.Spawn<DrawNode>(null, parent);
					if (spawned == null)
					{
						return;
					}
					if (state.DrawNodes.Count <= count)
					{
						state.DrawNodes.Add(spawned.poolObject);
					}
					else
					{
						state.DrawNodes[count] = spawned.poolObject;
					}
				}
				state.DrawNodes[count].Setup(path, draw, section);
				count++;
			}
		}
		for (int i = state.DrawNodes.Count - 1; i >= count; i--)
		{
			if (state.DrawNodes[i] != null)
			{
				state.DrawNodes[i].Despawn();
			}
			state.DrawNodes.RemoveAt(i);
		}
		if (state.Paths.Count > count)
		{
			state.Paths.RemoveRange(count, state.Paths.Count - count);
		}
	}

	/// <summary>
	/// A copy of the material (a blank one without) with the texture and solidity of a section,
	/// made once per combination.
	/// </summary>
	public Material GetMaterial(Material material, Texture texture, float amountSolid)
	{
		string key = (material != null ? material.name : "") + "|" + (texture != null ? texture.name : "") + "|" + amountSolid;
		Material result;
		if (!materials.TryGetValue(key, out result) || result == null)
		{
			result = material != null ? new Material(material) : new Material((Shader)null);
			result.name = key;
			result.SetFloat("_AmountSolid", amountSolid);
			materials[key] = result;
		}
		return result;
	}

	/// <summary>
	/// The outline of a shape. Closed shapes (circle, cone, rectangle) loop; a lob arc is an open
	/// line with its own stroke width. Paths with normals get one outward normal per point.
	/// </summary>
	public static void GenPath(DrawShape shape, ProtoDraw.Section section, DrawPath path)
	{
		bool hasNormals = section.type == ProtoDraw.Section.EType.PathInterior || section.type == ProtoDraw.Section.EType.PathExterior;
		path.Tag = shape.Tag;
		switch (shape.Type)
		{
			case DrawShape.EType.Circle:
				{
					path.Clear(hasNormals, true);
					int n = Mathf.Max(3, shape.ThetaResolution);
					for (int i = 0; i < n; i++)
					{
						float theta = i * 2.0f * Mathf.PI / n;
						Vector3 dir = new Vector3(Mathf.Cos(theta), 0.0f, Mathf.Sin(theta));
						path.Points.Add(shape.A + dir * shape.OuterRadius);
						if (hasNormals)
						{
							path.Normals.Add(dir);
						}
					}
					break;
				}
			case DrawShape.EType.Cone:
				{
					path.Clear(hasNormals, true);
					int n = Mathf.Max(2, Mathf.CeilToInt(shape.ThetaResolution * shape.ThetaWidth / (2.0f * Mathf.PI)));
					float theta0 = shape.Theta - shape.ThetaWidth * 0.5f;
					for (int i = 0; i <= n; i++)
					{
						float theta = theta0 + shape.ThetaWidth * i / n;
						path.Points.Add(shape.A + new Vector3(Mathf.Cos(theta), 0.0f, Mathf.Sin(theta)) * shape.OuterRadius);
					}
					for (int i = n; i >= 0; i--)
					{
						float theta = theta0 + shape.ThetaWidth * i / n;
						path.Points.Add(shape.A + new Vector3(Mathf.Cos(theta), 0.0f, Mathf.Sin(theta)) * shape.InnerRadius);
					}
					if (hasNormals)
					{
						path.Normals = null;
					}
					break;
				}
			case DrawShape.EType.RectLine:
				{
					path.Clear(false, true);
					Vector3 side = Vector3.Cross(shape.B.normalized, Vector3.up) * (shape.Width * 0.5f);
					path.Points.Add(shape.A - side);
					path.Points.Add(shape.A + shape.B - side);
					path.Points.Add(shape.A + shape.B + side);
					path.Points.Add(shape.A + side);
					break;
				}
			case DrawShape.EType.LobbedArc:
				{
					path.Clear(false, false);
					float height = shape.B.magnitude * kLobHeightCoef;
					for (int i = 0; i <= kLobResolution; i++)
					{
						float t = (float)i / kLobResolution;
						path.Points.Add(shape.A + shape.B * t + Vector3.up * (4.0f * height * t * (1.0f - t)));
					}
					path.StrokeWidthClamp = shape.Width;
					break;
				}
			case DrawShape.EType.Custom:
				{
					if (path != shape.path)
					{
						path.Clear(false, shape.path.IsLoop);
						path.Points.AddRange(shape.path.Points);
					}
					break;
				}
		}
	}
}
