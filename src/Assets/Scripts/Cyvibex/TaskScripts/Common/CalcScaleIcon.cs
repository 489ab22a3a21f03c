using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace Cyvibex.TaskScripts.Common
{
	/// <summary>
	/// All state is static and reset by each public entry point, so calls must not interleave.
	/// </summary>
	public class CalcScaleIcon
	{
		private static float fSumScale;							// суммарный scale для нескольких обьектов
		private static int rowCount;
		private static float maxHieghtIcon = 0;
		private static float objWidthMax = 0;


		/// <summary>
		/// Возвращает размер нового scale объекта=1, если к нему применить этот метод
		/// </summary>
		/// <param name="objSize">Размер объекта tile</param>
		/// <param name="objsPadding">Отступы для строк и столбцов обьектов</param>
		/// <param name="parentAreaSize">Размер использ области</param>
		/// <param name="startScale">The scale that being multiplied</param>
		/// <returns>Новое значение scale объекта</returns>
		public static float GetOneObjScaleToFitArea(Vector2 objSize, Vector2 objsPadding, Vector2 parentAreaSize, float startScale)
		{
			// One object as a 1x1 grid, with the padding also used as spacing.
			Vector2[] objsPosition = { Vector2.zero };

			return GetObjsScaleToFitArea(objSize, 1, 1, 1, false, objsPadding, objsPadding, new Rect(0, 0, parentAreaSize.x, parentAreaSize.y), startScale, ref objsPosition);
		}

		/// <summary>
		/// Рассчитывает и возвращает размер масштаба каждого объекта
		/// </summary>
		/// <param name="objSize">Размер объекта</param>
		/// <param name="countColumn">Количество объектов в строке</param>
		/// <param name="rowCount">Количество строк</param>
		/// <param name="objsPadding">Отступы для строк и столбцов объектов</param>
		/// <param name="rectParentArea">Размер использ области</param>
		/// <param name="startScale">The scale that being multiplied</param>
		/// <param name="isParentAlignUP">True - if parent is aligned with UP</param>
		/// <returns>Размер нового Scale для каждого объекта</returns>
		public static float GetObjsScaleToFitArea(Vector2 objSize, int countColumn, int rowCount, Vector2 objsPadding, Rect rectParentArea, float startScale, bool isParentAlignUP = false)
		{
			// Size and padding are scaled by startScale before fitting, and the result is
			// multiplied back. Example: startScale 2 and a fitted 0.5 return 1.0.
			fSumScale = 1;
			maxHieghtIcon = 0;

			objSize.x *= startScale;
			objSize.y *= startScale;
			objsPadding.x *= startScale;
			objsPadding.y *= startScale;
			// The positions are computed here but only the scale is returned.
			Vector2[] objsPosition = new Vector2[countColumn * rowCount];
			return CalculateObjsGridScaleAndPosition(ref objsPosition, objSize, 0, countColumn, rowCount,
				objsPadding, objsPadding, rectParentArea, false, TaskUtils.Anchor.MiddleCenter) * startScale;
		}

		public static float GetObjsScaleToFitArea(Vector2 objSize, int objsCount, int countColumn, int rowCount, bool isParentAlignUP, Vector2 objsPadding, Vector2 objsSpacing, Rect rectParentArea, float startScale, ref Vector2[] objsPosition, TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, bool isCenteringLastRow = false)
		{
			fSumScale = 1;
			maxHieghtIcon = 0;
			int objCount = 0;
			// With both counts positive, the grid capacity is used and objsCount 0 means a full
			// grid. Otherwise objsCount is used; for example 7 objects with 3 columns and 0 rows
			// gives ceil(7/3) = 3 rows later.
			if (countColumn > 0 && rowCount > 0)
			{
				objCount = countColumn * rowCount;
				if (objsCount == 0)
				{
					objsCount = objCount;
				}
			}
			else
			{
				if (objsCount == 0)
				{
					objsCount = countColumn * rowCount;
				}
				objCount = objsCount;
			}

			// Unlike the first overload, only the size is scaled here, not padding or spacing.
			objSize *= startScale;
			// To center the last row, the layout is left-aligned first and CenteringPosX then
			// shifts each row by half its leftover width.
			TaskUtils.Anchor ancor = (isCenteringLastRow == true) ? TaskUtils.Anchor.MiddleLeft : anchor;
			float ret = CalculateObjsGridScaleAndPosition(ref objsPosition, objSize, objCount, countColumn, rowCount,
					 objsPadding, objsSpacing, rectParentArea, isParentAlignUP, ancor);

			if (isCenteringLastRow)
			{
				// Sizes are brought to the fitted scale so CenteringPosX measures rows in the same
				// units as the positions.
				objSize *= ret;
				objsPadding *= ret;
				objsSpacing *= ret;
				Vector2[] objsSize = new Vector2[objsCount];
				for(int i = 0; i < objsSize.Length; i++)
                {
					objsSize[i] = objSize;
                }
				CenteringPosX(ref objsPosition, rowCount > 0 ? rowCount : Mathf.CeilToInt((float)objsCount / countColumn), objsCount, objsSize, objsPadding, objsSpacing, rectParentArea, TaskUtils.Anchor.MiddleCenter);
			}
			return ret * startScale;
		}

		/// <summary>
		/// Рассчитывает и возвращает размер масштаба каждого объекта
		/// </summary>
		/// <param name="objsSizes">Массив размеров объектов tile</param>
		/// <param name="objSpacing">Отступы между объектами по Х и У</param>
		/// <param name="rectParentArea">Размер использ области</param>
		/// <param name="objPosition">Массив позиций объектов</param>
		/// <param name="objsPadding">Отступ для объектов tile</param>
		/// <param name="startScale">The scale that being multiplied</param>
		/// <param name="anchor">Выравнивающий якорь</param>
		/// <param name="newLines">если символ в конце слова, то перенести строку на новый объект</param>
		/// <returns>Размер нового Scale для каждого объекта</returns>
		public static float GetObjsScaleToFitArea(Vector2[] objsSizes, Vector2 objSpacing, Rect rectParentArea,
					 ref Vector2[] objPosition, Vector2 objsPadding, float startScale, TaskUtils.Anchor anchor = TaskUtils.Anchor.MiddleCenter, bool[] newLines = null,
					 bool bNotScale = false, bool isParentAlignUP = false)
		{

			// Returns 1 on bad input. objPosition must be preallocated to the length of objsSizes.
			if (objsSizes == null || objsSizes.Length == 0 || objPosition == null || objPosition.Length != objsSizes.Length || startScale <= 0)
			{
				Debug.LogWarning("Not set all argument!");
				return 1;
			}
			fSumScale = 1;
			rowCount = 1;
			objWidthMax = 0;
			maxHieghtIcon = 0;

			int objCount = objsSizes.Length;
			Vector2[] objSz = new Vector2[objsSizes.Length];
			Vector2 objSp = new Vector2();
			objSp = objSpacing;

			//---------- initializing ----------
			for (int i = 0; i < objsSizes.Length; i++)
			{
				objSz[i].x = objsSizes[i].x * startScale;
				objSz[i].y = objsSizes[i].y * startScale;
			}
			float ret = 1;
			float rowsheight;
			rowCount = 0;


			if (objCount == 1)
			{
				ret = CalculateObjsGridScaleAndPosition(ref objPosition, objSz[0], 1, 1, 1, objsPadding, objsPadding, rectParentArea, false, anchor);
				return ret * startScale;                    // стоп, не продолжаем расчитывать - одна цифра
			}
			// This shrinks objSz in place and sets the static rowCount and maxHieghtIcon that the
			// next lines read.
			ret = CalculateObjsScaleAndPosition(ref objPosition, objSz, objSp, objsPadding, rectParentArea, bNotScale, newLines);   // начали расчет
			ret *= startScale;
			for (int i = 0; i < objsSizes.Length; i++)
			{
				objSz[i] = objsSizes[i] * ret;
			}
			objSp = objSpacing;
			// Leftover vertical space. Example: area 500, padding 10, two rows of 100 with spacing
			// 20 gives 500 - 240 = 260, and the rows move down 130 to be centered.
			rowsheight = rectParentArea.height - (objsPadding.y * 2f + (maxHieghtIcon * rowCount + objSp.y * (rowCount - 1)));
			for (int i = 0; i < objPosition.Length; i++)
			{
				if (isParentAlignUP)
				{
					// A top-aligned parent is measured from its top, so the shift adds half the
					// area height.
					objPosition[i].y -= rectParentArea.height / 2f + rowsheight / 2f;
				}
				else
				{
					objPosition[i].y -= rowsheight / 2;         //выровняли объекты на линиюю по середине парент области
				}
			}
			CenteringPosX(ref objPosition, rowCount, objCount, objSz, objsPadding, objSp, rectParentArea, anchor, null);
			return ret;
		}

		/// <summary>
		/// Рассчитывает позиции объекта в паренте, по ширине min-последний.x + половина ширины объекта,
		/// max-первый.x - половина ширины объекта, если objsAlign.Left-то первый-половина ширины объекта
		/// </summary>
		/// <param name="objsSizes">Массив размеров объектов</param>
		/// <param name="isSpaceChar">Символы-разделители</param>
		/// <param name="newLines">Символ конца слова</param>
		/// <param name="viewSize">Размер парент области</param>
		/// <param name="objSpacing">Отступы между объетами</param>
		/// <param name="objsPadding">Отступы объектов от границ парента</param>
		/// <param name="objsAlign">Выравнивание объектов(тайлов) - Left,Center,Right</param>
		/// <param name="bNotScale">Не масштабируем объект</param>
		/// <param name="isParentAlignUP">True - Указывает, что парент выровнен по-верху</param>
		/// <returns></returns>
		public static Vector2[] GetObjsPosToFitWidth(Vector2[] objsSizes, bool[] isSpaceChar, bool[] newLines,
					 Vector2 viewSize, Vector2 objSpacing, Vector2 objsPadding, TaskUtils.Anchor objsAlign = TaskUtils.Anchor.MiddleCenter,
					 bool bNotScale = false, bool isParentAlignUP = false)
		{
			// Returns null on empty input or non-positive width; callers must handle it.
			if (objsSizes == null || objsSizes.Length == 0 || viewSize.x <= 0)
			{
				Debug.LogWarning("GetObjsPosToFitWidth: Not set all argument!");
				return null;
			}

			// isSpaceChar and newLines must be non-null and at least as long as objsSizes, since
			// they are indexed directly. rowCount is set as a side effect and read just below.
			Vector2[] objsPositions = CalculateObjsPosition(objsSizes, objSpacing, objsPadding, viewSize.x, isSpaceChar, newLines);

			CenteringPosX(ref objsPositions, rowCount, objsSizes.Length, objsSizes, objsPadding, objSpacing, new Rect(0, 0, viewSize.x, viewSize.y), objsAlign, isSpaceChar);
			// Height runs from the first row to the last plus one object height. The layout is
			// centered vertically only when space is left; otherwise it stays top-aligned.
			float objsHeight = objsPositions[0].y - objsPositions[objsPositions.Length - 1].y + objsSizes[0].y;
			float dif = viewSize.y - (objsHeight + objsPadding.y * 2);
			if (dif > 0)
			{
				float halfDif = dif / 2;
				for (var i = 0; i < objsPositions.Length; i++)
				{
					objsPositions[i].y -= halfDif;
				}
			}
			return objsPositions;
		}

		/// <summary>
		/// Рассчитывает позиции объекта в паренте, по ширине min-последний.x + половина ширины объекта,
		/// max-первый.x - половина ширины объекта, если objsAlign.Left-то первый-половина ширины объекта
		/// </summary>
		/// <param name="objsSizes">Массив размеров объектов</param>
		/// <param name="isSpaceChar">массив символов-разделителей</param>
		/// <param name="newLines">Символ конца слова</param>
		/// <param name="parentWidth">Размер парент области</param>
		/// <param name="objSpacing">Отступы между объетами</param>
		/// <param name="objsPadding">Отступы объектов от границ парента</param>
		/// <returns></returns>
		private static Vector2[] CalculateObjsPosition(Vector2[] objsSizes, Vector2 objSpacing, Vector2 objsPadding, float parentWidth, bool[] isSpaceChar, bool[] newLines)
		{
			// Word wrap: x is measured from the parent center, and y runs down from the top, so it
			// is always negative.
			Vector2[] objsPosition = new Vector2[objsSizes.Length];
			maxHieghtIcon = 0;
			rowCount = 1;
			int tempRowCount = rowCount;
			int countIterat = 0;
			int last = 0;
			int objCount = objsSizes.Length;
			float pX = objsPadding.x;
			float pY = objsPadding.y;
			for (int i = 0; i < objCount; i++)
			{
				if (maxHieghtIcon < objsSizes[i].y)
				{
					maxHieghtIcon = objsSizes[i].y;
				}
			}
			for (int i = 0; i < objCount; i++)
			{
				// rowCount is raised while wrapping; pY advances by one row height when the next
				// object is placed.
				if (rowCount > tempRowCount)
				{
					pY += objSpacing.y + maxHieghtIcon;
					tempRowCount = rowCount;
				}
				if (pX + objsSizes[i].x + objsPadding.x > parentWidth ||
					newLines[i])
				{
					// A space or forced break stays at the end of the current row, and the next
					// object starts a new row.
					if (isSpaceChar[i] || newLines[i])
					{
						objsPosition[i].x = -parentWidth / 2f + pX + objsSizes[i].x / 2f;
						rowCount++;
						pX = objsPadding.x;
						objsPosition[i].y = -pY - maxHieghtIcon / 2f;
						continue;
					}
					// Mid-word overflow: back up to the last separator so the loop resumes after
					// it on a new row and the whole word wraps. If none is found, only the current
					// object moves down. Index 0 is never checked as a separator.
					if (i > 0 && countIterat < 3)
					{
						int k = i - 1;
						for (; k > 0; k--)
						{
							if (isSpaceChar[k] || newLines[k])  // если символ-разделитель или символ в конце слова
							{
								i = k;
								rowCount++;
								pX = objsPadding.x;
								break;
							}
						}
						if (k <= 0)
						{
							i--;
							rowCount++;
							pX = objsPadding.x;
						}
						// Backing up to the same index repeatedly means the word cannot fit even
						// on its own row; after three tries it is reported below.
						if (last == i)
						{
							countIterat++;
						}
						last = i;
						continue;
					}
					// The loop stops here, so objects after this one keep zero positions.
					if (countIterat > 2)
					{
						UnityEngine.Debug.LogWarning("Word too long !!!");
						// The console opens only in developer mode outside auto tests.
						if (!Cyvibex.Common.Settings.DeveloperMode || Cyvibex.Common.Settings.AutoTest)
						{
							break;
						}
						else
						{
							Consolation.Console.ShowConsole(false, false);
							break;
						}
					}
					// Reached only when the first object alone overflows; it is skipped and keeps
					// a zero position.
					continue;
				}
				objsPosition[i].x = -parentWidth / 2f + pX + objsSizes[i].x / 2f;
				pX += objsSizes[i].x + objSpacing.x;
				objsPosition[i].y = -pY - maxHieghtIcon / 2f;
			}

			return objsPosition;
		}

		/// <summary>
		/// Центрируем по Х объекты в паренте
		/// </summary>
		/// <param name="rowCount">Количество строк объектов</param>
		/// <param name="objsPositions">Массив позиций объектов</param>
		/// <param name="objsCount">Количество объектов</param>
		/// <param name="objsSize">Размер объекта</param>
		/// <param name="objPadding">Отступ для объектов</param>
		/// <param name="objSpacing">Промежуток между объектами</param>
		/// <param name="rectParentArea">Размер парент области</param>
		/// <param name="anchor">Выравнивание объекты Left-Center-Right</param>
		private static void CenteringPosX(ref Vector2[] objsPositions, int rowCount, int objsCount, Vector2[] objsSize, Vector2 objPadding, Vector2 objSpacing, Rect rectParentArea, TaskUtils.Anchor anchor, bool[] isObjSpace = null)
		{
			// Rows are detected by changes in y. Starting at ScreenHeight/2 assumes every position
			// lies below it, so the first object opens row 0.
			float yCord = CyvibexController.ScreenHeight / 2f;
			Assert.IsTrue(objsCount == (objsSize.Length));      // если не верный размер передан, то будет исключение

			float[] rowWidthTot = new float[rowCount];
			int countRows = -1;
			float sumObjectsWidth = 0;
			List<int> objectsId = new List<int>();
			// Only center anchors move anything; left and right anchors leave positions as they
			// are.
			if (anchor == TaskUtils.Anchor.MiddleCenter || anchor == TaskUtils.Anchor.LowerCenter || anchor == TaskUtils.Anchor.UpperCenter)
			{
				// Runs to objsCount inclusive so the last row is flushed.
				for (int i = 0; i <= objsCount; i++)                                               // обрабатывает объекты до переноса строки
				{
					if (i >= objsCount || objsPositions[i].y < yCord)				// если индекс вышел за рамки или след элемент во вне строки
					{
						if (sumObjectsWidth > 0)
						{
							// A trailing space neither counts toward the row width nor gets
							// shifted.
							if (isObjSpace != null && isObjSpace[i - 1])
							{
								sumObjectsWidth -= (objsSize[i - 1].x + objSpacing.x);
								objectsId.Remove(i - 1);
							}
							if (countRows >= rowWidthTot.Length) break; // переполнен диапазон массива
							// Leftover width, with the last spacing removed. Example: width 600,
							// padding 20, three objects of 100 with spacing 10 gives 560 - 320 =
							// 240, so each object shifts 120.
							rowWidthTot[countRows] = rectParentArea.width - objPadding.x * 2 - (sumObjectsWidth - objSpacing.x);
							if (rowWidthTot[countRows] > 1)
							{
								for (int j = 0; j < objectsId.Count; j++)
								{
									objsPositions[objectsId[j]].x += rowWidthTot[countRows] / 2;
								}
							}
							objectsId.Clear();
							sumObjectsWidth = 0;
						}
						if (i >= objsCount) break;
						countRows++;
						yCord = objsPositions[i].y;                 // сохраняем новый кординат Y строки
					}
					if (objsPositions[i].y == yCord)
					{
						// A space at the start of a row is not counted, and one spacing is taken
						// back.
						if (sumObjectsWidth == 0 && isObjSpace != null && isObjSpace[i])
						{
							sumObjectsWidth -= objSpacing.x;
						}
						else
						{
							sumObjectsWidth += objsSize[i].x + objSpacing.x;
							objectsId.Add(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Рассчитывает и возвращает размер масштаба каждого объекта, рассчет происходит по размеру parentArea и размеру объектов
		/// </summary>
		/// <param name="objsPositions">Массив позиций объектов</param>
		/// <param name="objsSizes">Массив размеров объект</param>
		/// <param name="objSpacing">Отступы между объектами по Х и У</param>
		/// <param name="objsPadding">Отступ для объектов tile</param>
		/// <param name="rectParentArea">Размер использ области</param>
		/// <param name="bNotScale">true - не масштабируем объект</param>
		/// <param name="newLines">если символ в конце слова, то перенести строку на новый объект</param>
		/// <returns>Возвращает размер Scale объекта</returns>
		private static float CalculateObjsScaleAndPosition(ref Vector2[] objsPositions, Vector2[] objsSizes, Vector2 objSpacing,
					 Vector2 objsPadding, Rect rectParentArea, bool bNotScale = false, bool[] newLines = null)
		{
			// Recursive shrink by 0.96 until the layout fits or fSumScale drops to 0.02, which
			// takes about 96 levels. objsSizes is modified in place.
			float pX = 0, pY = 0;
			float ratio = 0.96f;                          // на сколько уменьшаем scale
			bool isOut = false;
			int objCount = objsSizes.Length;
			for (int i = 0; i < objCount; i++)
			{
				// Computed once per top-level call, since callers reset it to 0, and then scaled
				// along with the sizes.
				if (maxHieghtIcon == 0)
				{
					for (int t1 = 0; t1 < objCount; t1++)                  // ищем макс высоту с прошлого цикла
					{
						if (maxHieghtIcon < objsSizes[t1].y)
						{
							maxHieghtIcon = objsSizes[t1].y;
						}
					}
				}
				// позиционируем объекты tile
				if (pX == 0) pX = objsPadding.x;
				if (pY == 0) pY = objsPadding.y;
				objsPositions[i].x = (-rectParentArea.width / 2) + (objsSizes[i].x / 2) + pX;           // позиционируем объекты tile по Х по ширине объекта
				objsPositions[i].y = rectParentArea.height / 2 - (maxHieghtIcon / 2) - pY;              // позиционируем объекты tile по Y по высоте объекта
				if (i < objCount)
				{
					pX += objsSizes[i].x + objSpacing.x;
					bool outWidth = i + 1 < objCount ? pX + objsSizes[i + 1].x + objsPadding.x > rectParentArea.width : false;
					if (outWidth || (newLines != null && newLines[i]))				// если следующий объект выходит за рамки или текущий символ в конце слова
					{
						// "короткое" слово влазит в строку, слово не в конце строки, но переносим строку
						if (newLines != null && outWidth)
						{
							isOut = true;
							break;
						}
						pY += objSpacing.y + maxHieghtIcon;
						if (pY + objsPadding.y > rectParentArea.height)
						{
							isOut = true;
							break;
						}
						pX = 0;
					}
					else if (pY + maxHieghtIcon + objsPadding.y > rectParentArea.height)
					{
						isOut = true;
						break;
					}
				}
			}
			if (!isOut)
			{
				// Computed once and scaled with ratio. Any single object at least as wide as the
				// area forces a shrink.
				if (objWidthMax == 0)
				{
					for (int i = 0; i < objsSizes.Length; i++)
					{
						if (objsSizes[i].x > objWidthMax)
						{
							objWidthMax = objsSizes[i].x;
						}
					}
				}
				if (objWidthMax >= rectParentArea.width)
				{
					isOut = true;
				}
				else
				{
					// Counts rows as each new lower y; rows only move down, and the start value
					// lies above any row.
					float minVal = 7777777f;
					for (int i = 0; i < objsPositions.Length; i++)
					{
						if (objsPositions[i].y < minVal)
						{
							rowCount++;
							minVal = objsPositions[i].y;
						}
					}
				}
			}
			// With bNotScale, overflow is left as is and the scale stays at its current value.
			if (isOut && fSumScale > 0.02f && bNotScale == false)
			{
				fSumScale *= ratio;
				for (int i = 0; i < objCount; i++)							// новые размеры объектов уменьш
				{
					objsSizes[i].x *= ratio;
					objsSizes[i].y *= ratio;
				}
				objWidthMax *= ratio;
				maxHieghtIcon *= ratio;
				return CalculateObjsScaleAndPosition(ref objsPositions, objsSizes, objSpacing, objsPadding, rectParentArea, bNotScale, newLines);		// устанавливаем новые коор-ты объекты с Scale
			}
			return fSumScale;
		}

		/// <summary>
		/// Рассчитывает и возвращает размер масштаба каждого объекта, все объекты row-column в рассчет положения
		/// </summary>
		/// <param name="objsPositions">Массив объектов туля</param>
		/// <param name="objsSizes">Размер массива объекта</param>
		/// <param name="objsCount">Количество объектов в массиве</param>
		/// <param name="countColumn">Количество столбцов</param>
		/// <param name="rowCount">Количество строк</param>
		/// <param name="objsPadding">Отступы объекстов tile</param>
		/// <param name="objsSpacing">Промежуток между объектами по Х и У</param>
		/// <param name="rectParentArea">Размер использ области</param>
		/// <param name="isParentAlignUP">True - если Парент Выравнен наверху</param>
		/// <returns>Размер Скейла массива объекта</returns>
		private static float CalculateObjsGridScaleAndPosition(ref Vector2[] objsPositions, Vector2 objsSizes, int objsCount, int countColumn, int rowCount,
					 Vector2 objsPadding, Vector2 objsSpacing, Rect rectParentArea, bool isParentAlignUP, TaskUtils.Anchor ancor)
		{
			float objWidthAreaField = 0;
			float objHeightAreaField = 0;
			// Grid shrink by 0.98 per step, applied to size, padding and spacing, up to about 194
			// levels.
			float ratio = 0.98f;                          // на сколько уменьшаем scale
			bool isOut = false;

			// With rowCount 0, rows are derived from objsCount, so countColumn must be positive.
			if (rowCount == 0)
			{
				rowCount = Mathf.CeilToInt((float)objsCount / countColumn);
			}
			// Example: padding 10, size 100, spacing 20, 3 columns gives 20 + 360 - 20 = 360.
			objWidthAreaField = objsPadding.x * 2 + (objsSizes.x + objsSpacing.x) * countColumn - objsSpacing.x;
			objHeightAreaField = objsPadding.y * 2 + (objsSizes.y + objsSpacing.y) * rowCount - objsSpacing.y;

			if (objWidthAreaField > rectParentArea.width)				// ширина объектов больше чем ширина парент области
			{
				isOut = true;
			}
			if (objHeightAreaField > rectParentArea.height)				// высота области больше чем высота парент области
			{
				isOut = true;
			}
			if (isOut && fSumScale > 0.02f)
			{
				//--------- ratio ----------
				fSumScale *= ratio;
				Vector2 objsSizeR = objsSizes * ratio;			// новые размеры объектов уменьш
				Vector2 objsPaddingR = objsPadding * ratio;
				Vector2 objsSpacingR = objsSpacing * ratio;
				return CalculateObjsGridScaleAndPosition(ref objsPositions, objsSizeR, objsCount, countColumn, rowCount, objsPaddingR, objsSpacingR, rectParentArea, isParentAlignUP, ancor);		// устанавливаем новые коор-ты объекты с Scale
			}

			// objCount marks the index after the current row's last column; reaching that column
			// moves to the next row.
			int objCount = countColumn;
			int posRow = 0;
			//---------- center align objects in area ----------
			float leftSpace = rectParentArea.width - objWidthAreaField;
			float xPosShift = -rectParentArea.width / 2f + (leftSpace / 2f) + objsPadding.x + objsSizes.x / 2f;

			if (ancor == TaskUtils.Anchor.MiddleLeft || ancor == TaskUtils.Anchor.LowerLeft || ancor == TaskUtils.Anchor.UpperLeft)
			{
				xPosShift = -rectParentArea.width / 2f + objsPadding.x + objsSizes.x / 2f;
			}

			float yPosShift = 0;
			float topSpace = rectParentArea.height - objHeightAreaField;
			// UpperCenter drops the top space so the grid sits flush at the top.
			if (ancor == TaskUtils.Anchor.UpperCenter)
			{
				topSpace = 0;
			}
			yPosShift = isParentAlignUP ? 0 - (topSpace / 2f) - objsPadding.y - objsSizes.y / 2 :
				rectParentArea.height / 2f - (topSpace / 2f) - objsPadding.y - objsSizes.y / 2;

			//-----------------------
			for (int i = 0; i < objsCount; i++)
			{
				objsPositions[i].x = xPosShift + (i - countColumn * posRow) * (objsSizes.x + objsSpacing.x);//позиционируем объекты по Х по ширине объекта
				objsPositions[i].y = yPosShift - posRow * (objsSizes.y + objsSpacing.y);            //позиционируем объекты по Y по высоте объекта
				if (i >= objCount - 1)
				{
					objCount += countColumn;
					posRow++;
				}
			}
			return fSumScale;
		}
	}
}
