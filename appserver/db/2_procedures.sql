-- Insert, update and delete procedures of the forms (sdpz001.pz00109..111, pz00117..119).
create procedure sp_sdbs015_insert @bs01501 varchar(200), @bs01502 varchar(200), @bs01503 varchar(200), @bs01504 varchar(200), @bs01505 varchar(200), @bs01506 varchar(200), @bs01507 varchar(200), @bs01508 int, @bs01509 varchar(200), @bs01510 varchar(200), @bs01511 varchar(200), @bs01512 varchar(200), @bs01513 int, @bs01514 decimal(18,4), @bs01515 int, @bs01516 varchar(200), @bs01517 decimal(18,4), @bs01518 varchar(200), @bs01519 varchar(200), @bs01520 varchar(200), @bs01521 varchar(200), @bs01522 varchar(200), @bs01523 varchar(200), @bs01524 varchar(200), @bs01525 varchar(200), @bs01526 varchar(200), @bs01527 varchar(200), @bs01528 varchar(200), @bs01529 varchar(200), @bs01530 varchar(200) as
insert into sdbs015 (bs01501,bs01502,bs01503,bs01504,bs01505,bs01506,bs01507,bs01508,bs01509,bs01510,bs01511,bs01512,bs01513,bs01514,bs01515,bs01516,bs01517,bs01518,bs01519,bs01520,bs01521,bs01522,bs01523,bs01524,bs01525,bs01526,bs01527,bs01528,bs01529,bs01530)
values (@bs01501,@bs01502,@bs01503,@bs01504,@bs01505,@bs01506,@bs01507,@bs01508,@bs01509,@bs01510,@bs01511,@bs01512,@bs01513,@bs01514,@bs01515,@bs01516,@bs01517,@bs01518,@bs01519,@bs01520,@bs01521,@bs01522,@bs01523,@bs01524,@bs01525,@bs01526,@bs01527,@bs01528,@bs01529,@bs01530)
GO
create procedure sp_sdbs015_update @bs01501 varchar(200), @bs01502 varchar(200), @bs01503 varchar(200), @bs01504 varchar(200), @bs01505 varchar(200), @bs01506 varchar(200), @bs01507 varchar(200), @bs01508 int, @bs01509 varchar(200), @bs01510 varchar(200), @bs01511 varchar(200), @bs01512 varchar(200), @bs01513 int, @bs01514 decimal(18,4), @bs01515 int, @bs01516 varchar(200), @bs01517 decimal(18,4), @bs01518 varchar(200), @bs01519 varchar(200), @bs01520 varchar(200), @bs01521 varchar(200), @bs01522 varchar(200), @bs01523 varchar(200), @bs01524 varchar(200), @bs01525 varchar(200), @bs01526 varchar(200), @bs01527 varchar(200), @bs01528 varchar(200), @bs01529 varchar(200), @bs01530 varchar(200) as
update sdbs015 set bs01502=@bs01502, bs01503=@bs01503, bs01504=@bs01504, bs01505=@bs01505, bs01506=@bs01506, bs01507=@bs01507, bs01508=@bs01508, bs01509=@bs01509, bs01510=@bs01510, bs01511=@bs01511, bs01512=@bs01512, bs01513=@bs01513, bs01514=@bs01514, bs01515=@bs01515, bs01516=@bs01516, bs01517=@bs01517, bs01518=@bs01518, bs01519=@bs01519, bs01520=@bs01520, bs01521=@bs01521, bs01522=@bs01522, bs01523=@bs01523, bs01524=@bs01524, bs01525=@bs01525, bs01526=@bs01526, bs01527=@bs01527, bs01528=@bs01528, bs01529=@bs01529, bs01530=@bs01530
where bs01501=@bs01501
GO
create procedure sp_sdbs016_insert @bs01601 varchar(200), @bs01602 varchar(200), @bs01603 varchar(200), @bs01604 varchar(200), @bs01605 decimal(18,4), @bs01606 decimal(18,4), @bs01607 decimal(18,4), @bs01608 int, @bs01609 decimal(18,4), @bs01610 decimal(18,4), @bs01611 varchar(200), @bs01612 varchar(200), @bs01613 varchar(200), @bs01614 varchar(200), @bs01615 varchar(200), @bs01616 decimal(18,4), @bs01617 decimal(18,4), @bs01618 decimal(18,4) as
insert into sdbs016 (bs01601,bs01602,bs01603,bs01604,bs01605,bs01606,bs01607,bs01608,bs01609,bs01610,bs01611,bs01612,bs01613,bs01614,bs01615,bs01616,bs01617,bs01618)
values (@bs01601,@bs01602,@bs01603,@bs01604,@bs01605,@bs01606,@bs01607,@bs01608,@bs01609,@bs01610,@bs01611,@bs01612,@bs01613,@bs01614,@bs01615,@bs01616,@bs01617,@bs01618)
GO
create procedure sp_sdbs016_update @bs01601 varchar(200), @bs01602 varchar(200), @bs01603 varchar(200), @bs01604 varchar(200), @bs01605 decimal(18,4), @bs01606 decimal(18,4), @bs01607 decimal(18,4), @bs01608 int, @bs01609 decimal(18,4), @bs01610 decimal(18,4), @bs01611 varchar(200), @bs01612 varchar(200), @bs01613 varchar(200), @bs01614 varchar(200), @bs01615 varchar(200), @bs01616 decimal(18,4), @bs01617 decimal(18,4), @bs01618 decimal(18,4) as
update sdbs016 set bs01602=@bs01602, bs01603=@bs01603, bs01604=@bs01604, bs01605=@bs01605, bs01606=@bs01606, bs01607=@bs01607, bs01608=@bs01608, bs01609=@bs01609, bs01610=@bs01610, bs01611=@bs01611, bs01612=@bs01612, bs01613=@bs01613, bs01614=@bs01614, bs01615=@bs01615, bs01616=@bs01616, bs01617=@bs01617, bs01618=@bs01618
where bs01601=@bs01601
GO
create procedure sp_sdbs016_delete @bs01601 varchar(200) as
delete sdbs016 where bs01601=@bs01601
GO
create procedure sp_sdbs015_delete @bs01501 varchar(200) as
delete sdbs016 where bs01602=@bs01501
delete sdbs015 where bs01501=@bs01501
GO
create procedure sp_sdbs003_insert @bs00301 varchar(200), @bs00302 varchar(200), @bs00303 varchar(200), @bs00304 varchar(200), @bs00305 varchar(200), @bs00306 varchar(200), @bs00307 varchar(200), @bs00308 int, @bs00309 varchar(200), @bs00310 varchar(200), @bs00311 varchar(200), @bs00312 varchar(200), @bs00313 int, @bs00314 decimal(18,4), @bs00315 int, @bs00316 decimal(18,4), @bs00317 varchar(200), @bs00318 varchar(200), @bs00319 varchar(200), @bs00320 varchar(200), @bs00321 varchar(200), @bs00322 varchar(200), @bs00323 varchar(200), @bs00324 varchar(200), @bs00325 varchar(200), @bs00326 decimal(18,4) as
insert into sdbs003 (bs00301,bs00302,bs00303,bs00304,bs00305,bs00306,bs00307,bs00308,bs00309,bs00310,bs00311,bs00312,bs00313,bs00314,bs00315,bs00316,bs00317,bs00318,bs00319,bs00320,bs00321,bs00322,bs00323,bs00324,bs00325,bs00326)
values (@bs00301,@bs00302,@bs00303,@bs00304,@bs00305,@bs00306,@bs00307,@bs00308,@bs00309,@bs00310,@bs00311,@bs00312,@bs00313,@bs00314,@bs00315,@bs00316,@bs00317,@bs00318,@bs00319,@bs00320,@bs00321,@bs00322,@bs00323,@bs00324,@bs00325,@bs00326)
GO
create procedure sp_sdbs003_update @bs00301 varchar(200), @bs00302 varchar(200), @bs00303 varchar(200), @bs00304 varchar(200), @bs00305 varchar(200), @bs00306 varchar(200), @bs00307 varchar(200), @bs00308 int, @bs00309 varchar(200), @bs00310 varchar(200), @bs00311 varchar(200), @bs00312 varchar(200), @bs00313 int, @bs00314 decimal(18,4), @bs00315 int, @bs00316 decimal(18,4), @bs00317 varchar(200), @bs00318 varchar(200), @bs00319 varchar(200), @bs00320 varchar(200), @bs00321 varchar(200), @bs00322 varchar(200), @bs00323 varchar(200), @bs00324 varchar(200), @bs00325 varchar(200), @bs00326 decimal(18,4) as
update sdbs003 set bs00302=@bs00302, bs00303=@bs00303, bs00304=@bs00304, bs00305=@bs00305, bs00306=@bs00306, bs00307=@bs00307, bs00308=@bs00308, bs00309=@bs00309, bs00310=@bs00310, bs00311=@bs00311, bs00312=@bs00312, bs00313=@bs00313, bs00314=@bs00314, bs00315=@bs00315, bs00316=@bs00316, bs00317=@bs00317, bs00318=@bs00318, bs00319=@bs00319, bs00320=@bs00320, bs00321=@bs00321, bs00322=@bs00322, bs00323=@bs00323, bs00324=@bs00324, bs00325=@bs00325, bs00326=@bs00326
where bs00301=@bs00301
GO
create procedure sp_sdbs004_insert @bs00401 varchar(200), @bs00402 varchar(200), @bs00403 varchar(200), @bs00404 varchar(200), @bs00405 decimal(18,4), @bs00406 decimal(18,4), @bs00407 decimal(18,4), @bs00408 int, @bs00409 decimal(18,4), @bs00410 int, @bs00411 varchar(200), @bs00412 decimal(18,4), @bs00413 decimal(18,4), @bs00414 varchar(200), @bs00415 varchar(200), @bs00416 varchar(200), @bs00417 decimal(18,4) as
insert into sdbs004 (bs00401,bs00402,bs00403,bs00404,bs00405,bs00406,bs00407,bs00408,bs00409,bs00410,bs00411,bs00412,bs00413,bs00414,bs00415,bs00416,bs00417)
values (@bs00401,@bs00402,@bs00403,@bs00404,@bs00405,@bs00406,@bs00407,@bs00408,@bs00409,@bs00410,@bs00411,@bs00412,@bs00413,@bs00414,@bs00415,@bs00416,@bs00417)
GO
create procedure sp_sdbs004_update @bs00401 varchar(200), @bs00402 varchar(200), @bs00403 varchar(200), @bs00404 varchar(200), @bs00405 decimal(18,4), @bs00406 decimal(18,4), @bs00407 decimal(18,4), @bs00408 int, @bs00409 decimal(18,4), @bs00410 int, @bs00411 varchar(200), @bs00412 decimal(18,4), @bs00413 decimal(18,4), @bs00414 varchar(200), @bs00415 varchar(200), @bs00416 varchar(200), @bs00417 decimal(18,4) as
update sdbs004 set bs00402=@bs00402, bs00403=@bs00403, bs00404=@bs00404, bs00405=@bs00405, bs00406=@bs00406, bs00407=@bs00407, bs00408=@bs00408, bs00409=@bs00409, bs00410=@bs00410, bs00411=@bs00411, bs00412=@bs00412, bs00413=@bs00413, bs00414=@bs00414, bs00415=@bs00415, bs00416=@bs00416, bs00417=@bs00417
where bs00401=@bs00401
GO
create procedure sp_sdbs004_delete @bs00401 varchar(200) as
delete sdbs004 where bs00401=@bs00401
GO
create procedure sp_sdbs003_delete @bs00301 varchar(200) as
delete sdbs004 where bs00402=@bs00301
delete sdbs003 where bs00301=@bs00301
GO
create procedure sp_sdbs005_insert @bs00501 varchar(200), @bs00502 varchar(200), @bs00503 varchar(200), @bs00504 varchar(200), @bs00505 varchar(200), @bs00506 varchar(200), @bs00507 varchar(200), @bs00508 varchar(200), @bs00509 int, @bs00510 varchar(200), @bs00511 varchar(200), @bs00512 varchar(200), @bs00513 varchar(200), @bs00514 int, @bs00515 decimal(18,4), @bs00516 varchar(200) as
insert into sdbs005 (bs00501,bs00502,bs00503,bs00504,bs00505,bs00506,bs00507,bs00508,bs00509,bs00510,bs00511,bs00512,bs00513,bs00514,bs00515,bs00516)
values (@bs00501,@bs00502,@bs00503,@bs00504,@bs00505,@bs00506,@bs00507,@bs00508,@bs00509,@bs00510,@bs00511,@bs00512,@bs00513,@bs00514,@bs00515,@bs00516)
GO
create procedure sp_sdbs005_update @bs00501 varchar(200), @bs00502 varchar(200), @bs00503 varchar(200), @bs00504 varchar(200), @bs00505 varchar(200), @bs00506 varchar(200), @bs00507 varchar(200), @bs00508 varchar(200), @bs00509 int, @bs00510 varchar(200), @bs00511 varchar(200), @bs00512 varchar(200), @bs00513 varchar(200), @bs00514 int, @bs00515 decimal(18,4), @bs00516 varchar(200) as
update sdbs005 set bs00502=@bs00502, bs00503=@bs00503, bs00504=@bs00504, bs00505=@bs00505, bs00506=@bs00506, bs00507=@bs00507, bs00508=@bs00508, bs00509=@bs00509, bs00510=@bs00510, bs00511=@bs00511, bs00512=@bs00512, bs00513=@bs00513, bs00514=@bs00514, bs00515=@bs00515, bs00516=@bs00516
where bs00501=@bs00501
GO
create procedure sp_sdbs006_insert @bs00601 varchar(200), @bs00602 varchar(200), @bs00603 varchar(200), @bs00604 varchar(200), @bs00605 decimal(18,4), @bs00606 varchar(200), @bs00607 decimal(18,4), @bs00608 decimal(18,4), @bs00609 varchar(200), @bs00610 varchar(200), @bs00611 varchar(200), @bs00612 varchar(200), @bs00613 decimal(18,4), @bs00614 decimal(18,4) as
insert into sdbs006 (bs00601,bs00602,bs00603,bs00604,bs00605,bs00606,bs00607,bs00608,bs00609,bs00610,bs00611,bs00612,bs00613,bs00614)
values (@bs00601,@bs00602,@bs00603,@bs00604,@bs00605,@bs00606,@bs00607,@bs00608,@bs00609,@bs00610,@bs00611,@bs00612,@bs00613,@bs00614)
GO
create procedure sp_sdbs006_update @bs00601 varchar(200), @bs00602 varchar(200), @bs00603 varchar(200), @bs00604 varchar(200), @bs00605 decimal(18,4), @bs00606 varchar(200), @bs00607 decimal(18,4), @bs00608 decimal(18,4), @bs00609 varchar(200), @bs00610 varchar(200), @bs00611 varchar(200), @bs00612 varchar(200), @bs00613 decimal(18,4), @bs00614 decimal(18,4) as
update sdbs006 set bs00602=@bs00602, bs00603=@bs00603, bs00604=@bs00604, bs00605=@bs00605, bs00606=@bs00606, bs00607=@bs00607, bs00608=@bs00608, bs00609=@bs00609, bs00610=@bs00610, bs00611=@bs00611, bs00612=@bs00612, bs00613=@bs00613, bs00614=@bs00614
where bs00601=@bs00601
GO
create procedure sp_sdbs006_delete @bs00601 varchar(200) as
delete sdbs006 where bs00601=@bs00601
GO
create procedure sp_sdbs005_delete @bs00501 varchar(200) as
delete sdbs006 where bs00602=@bs00501
delete sdbs005 where bs00501=@bs00501
GO
create procedure sp_sdbs017_insert @bs01701 varchar(200), @bs01702 varchar(200), @bs01703 varchar(200), @bs01704 varchar(200), @bs01705 varchar(200), @bs01706 varchar(200), @bs01707 varchar(200), @bs01708 varchar(200), @bs01709 int, @bs01710 varchar(200), @bs01711 varchar(200), @bs01712 varchar(200), @bs01713 varchar(200), @bs01714 varchar(200), @bs01715 varchar(200), @bs01716 int, @bs01717 decimal(18,4) as
insert into sdbs017 (bs01701,bs01702,bs01703,bs01704,bs01705,bs01706,bs01707,bs01708,bs01709,bs01710,bs01711,bs01712,bs01713,bs01714,bs01715,bs01716,bs01717)
values (@bs01701,@bs01702,@bs01703,@bs01704,@bs01705,@bs01706,@bs01707,@bs01708,@bs01709,@bs01710,@bs01711,@bs01712,@bs01713,@bs01714,@bs01715,@bs01716,@bs01717)
GO
create procedure sp_sdbs017_update @bs01701 varchar(200), @bs01702 varchar(200), @bs01703 varchar(200), @bs01704 varchar(200), @bs01705 varchar(200), @bs01706 varchar(200), @bs01707 varchar(200), @bs01708 varchar(200), @bs01709 int, @bs01710 varchar(200), @bs01711 varchar(200), @bs01712 varchar(200), @bs01713 varchar(200), @bs01714 varchar(200), @bs01715 varchar(200), @bs01716 int, @bs01717 decimal(18,4) as
update sdbs017 set bs01702=@bs01702, bs01703=@bs01703, bs01704=@bs01704, bs01705=@bs01705, bs01706=@bs01706, bs01707=@bs01707, bs01708=@bs01708, bs01709=@bs01709, bs01710=@bs01710, bs01711=@bs01711, bs01712=@bs01712, bs01713=@bs01713, bs01714=@bs01714, bs01715=@bs01715, bs01716=@bs01716, bs01717=@bs01717
where bs01701=@bs01701
GO
create procedure sp_sdbs018_insert @bs01801 varchar(200), @bs01802 varchar(200), @bs01803 varchar(200), @bs01804 varchar(200), @bs01805 decimal(18,4), @bs01806 varchar(200), @bs01807 decimal(18,4), @bs01808 decimal(18,4), @bs01809 decimal(18,4), @bs01810 varchar(200), @bs01811 decimal(18,4), @bs01812 varchar(200), @bs01813 decimal(18,4), @bs01814 decimal(18,4), @bs01815 decimal(18,4) as
insert into sdbs018 (bs01801,bs01802,bs01803,bs01804,bs01805,bs01806,bs01807,bs01808,bs01809,bs01810,bs01811,bs01812,bs01813,bs01814,bs01815)
values (@bs01801,@bs01802,@bs01803,@bs01804,@bs01805,@bs01806,@bs01807,@bs01808,@bs01809,@bs01810,@bs01811,@bs01812,@bs01813,@bs01814,@bs01815)
GO
create procedure sp_sdbs018_update @bs01801 varchar(200), @bs01802 varchar(200), @bs01803 varchar(200), @bs01804 varchar(200), @bs01805 decimal(18,4), @bs01806 varchar(200), @bs01807 decimal(18,4), @bs01808 decimal(18,4), @bs01809 decimal(18,4), @bs01810 varchar(200), @bs01811 decimal(18,4), @bs01812 varchar(200), @bs01813 decimal(18,4), @bs01814 decimal(18,4), @bs01815 decimal(18,4) as
update sdbs018 set bs01802=@bs01802, bs01803=@bs01803, bs01804=@bs01804, bs01805=@bs01805, bs01806=@bs01806, bs01807=@bs01807, bs01808=@bs01808, bs01809=@bs01809, bs01810=@bs01810, bs01811=@bs01811, bs01812=@bs01812, bs01813=@bs01813, bs01814=@bs01814, bs01815=@bs01815
where bs01801=@bs01801
GO
create procedure sp_sdbs018_delete @bs01801 varchar(200) as
delete sdbs018 where bs01801=@bs01801
GO
create procedure sp_sdbs017_delete @bs01701 varchar(200) as
delete sdbs018 where bs01802=@bs01701
delete sdbs017 where bs01701=@bs01701
GO
create procedure sp_sdbs021_insert @bs02101 varchar(200), @bs02102 varchar(200), @bs02103 varchar(200), @bs02104 varchar(200), @bs02105 varchar(200), @bs02106 varchar(200), @bs02107 varchar(200), @bs02108 varchar(200), @bs02109 int, @bs02110 varchar(200), @bs02111 varchar(200), @bs02112 varchar(200), @bs02113 varchar(200), @bs02114 decimal(18,4), @bs02115 varchar(200), @bs02116 int, @bs02117 decimal(18,4) as
insert into sdbs021 (bs02101,bs02102,bs02103,bs02104,bs02105,bs02106,bs02107,bs02108,bs02109,bs02110,bs02111,bs02112,bs02113,bs02114,bs02115,bs02116,bs02117)
values (@bs02101,@bs02102,@bs02103,@bs02104,@bs02105,@bs02106,@bs02107,@bs02108,@bs02109,@bs02110,@bs02111,@bs02112,@bs02113,@bs02114,@bs02115,@bs02116,@bs02117)
GO
create procedure sp_sdbs021_update @bs02101 varchar(200), @bs02102 varchar(200), @bs02103 varchar(200), @bs02104 varchar(200), @bs02105 varchar(200), @bs02106 varchar(200), @bs02107 varchar(200), @bs02108 varchar(200), @bs02109 int, @bs02110 varchar(200), @bs02111 varchar(200), @bs02112 varchar(200), @bs02113 varchar(200), @bs02114 decimal(18,4), @bs02115 varchar(200), @bs02116 int, @bs02117 decimal(18,4) as
update sdbs021 set bs02102=@bs02102, bs02103=@bs02103, bs02104=@bs02104, bs02105=@bs02105, bs02106=@bs02106, bs02107=@bs02107, bs02108=@bs02108, bs02109=@bs02109, bs02110=@bs02110, bs02111=@bs02111, bs02112=@bs02112, bs02113=@bs02113, bs02114=@bs02114, bs02115=@bs02115, bs02116=@bs02116, bs02117=@bs02117
where bs02101=@bs02101
GO
create procedure sp_sdbs022_insert @bs02201 varchar(200), @bs02202 varchar(200), @bs02203 varchar(200), @bs02204 varchar(200), @bs02205 decimal(18,4), @bs02206 varchar(200), @bs02207 decimal(18,4), @bs02208 varchar(200), @bs02209 decimal(18,4), @bs02210 decimal(18,4), @bs02211 varchar(200), @bs02212 varchar(200), @bs02213 decimal(18,4) as
insert into sdbs022 (bs02201,bs02202,bs02203,bs02204,bs02205,bs02206,bs02207,bs02208,bs02209,bs02210,bs02211,bs02212,bs02213)
values (@bs02201,@bs02202,@bs02203,@bs02204,@bs02205,@bs02206,@bs02207,@bs02208,@bs02209,@bs02210,@bs02211,@bs02212,@bs02213)
GO
create procedure sp_sdbs022_update @bs02201 varchar(200), @bs02202 varchar(200), @bs02203 varchar(200), @bs02204 varchar(200), @bs02205 decimal(18,4), @bs02206 varchar(200), @bs02207 decimal(18,4), @bs02208 varchar(200), @bs02209 decimal(18,4), @bs02210 decimal(18,4), @bs02211 varchar(200), @bs02212 varchar(200), @bs02213 decimal(18,4) as
update sdbs022 set bs02202=@bs02202, bs02203=@bs02203, bs02204=@bs02204, bs02205=@bs02205, bs02206=@bs02206, bs02207=@bs02207, bs02208=@bs02208, bs02209=@bs02209, bs02210=@bs02210, bs02211=@bs02211, bs02212=@bs02212, bs02213=@bs02213
where bs02201=@bs02201
GO
create procedure sp_sdbs022_delete @bs02201 varchar(200) as
delete sdbs022 where bs02201=@bs02201
GO
create procedure sp_sdbs021_delete @bs02101 varchar(200) as
delete sdbs022 where bs02202=@bs02101
delete sdbs021 where bs02101=@bs02101
GO
create procedure sp_sdbs023_insert @bs02301 varchar(200), @bs02302 varchar(200), @bs02303 varchar(200), @bs02304 varchar(200), @bs02305 varchar(200), @bs02306 varchar(200), @bs02307 varchar(200), @bs02308 varchar(200), @bs02309 int, @bs02310 varchar(200), @bs02311 varchar(200), @bs02312 varchar(200), @bs02313 varchar(200), @bs02314 decimal(18,4), @bs02315 varchar(200), @bs02316 int, @bs02317 decimal(18,4) as
insert into sdbs023 (bs02301,bs02302,bs02303,bs02304,bs02305,bs02306,bs02307,bs02308,bs02309,bs02310,bs02311,bs02312,bs02313,bs02314,bs02315,bs02316,bs02317)
values (@bs02301,@bs02302,@bs02303,@bs02304,@bs02305,@bs02306,@bs02307,@bs02308,@bs02309,@bs02310,@bs02311,@bs02312,@bs02313,@bs02314,@bs02315,@bs02316,@bs02317)
GO
create procedure sp_sdbs023_update @bs02301 varchar(200), @bs02302 varchar(200), @bs02303 varchar(200), @bs02304 varchar(200), @bs02305 varchar(200), @bs02306 varchar(200), @bs02307 varchar(200), @bs02308 varchar(200), @bs02309 int, @bs02310 varchar(200), @bs02311 varchar(200), @bs02312 varchar(200), @bs02313 varchar(200), @bs02314 decimal(18,4), @bs02315 varchar(200), @bs02316 int, @bs02317 decimal(18,4) as
update sdbs023 set bs02302=@bs02302, bs02303=@bs02303, bs02304=@bs02304, bs02305=@bs02305, bs02306=@bs02306, bs02307=@bs02307, bs02308=@bs02308, bs02309=@bs02309, bs02310=@bs02310, bs02311=@bs02311, bs02312=@bs02312, bs02313=@bs02313, bs02314=@bs02314, bs02315=@bs02315, bs02316=@bs02316, bs02317=@bs02317
where bs02301=@bs02301
GO
create procedure sp_sdbs024_insert @bs02401 varchar(200), @bs02402 varchar(200), @bs02403 varchar(200), @bs02404 varchar(200), @bs02405 decimal(18,4), @bs02406 varchar(200), @bs02407 varchar(200), @bs02408 decimal(18,4), @bs02409 decimal(18,4), @bs02410 varchar(200), @bs02411 varchar(200), @bs02412 decimal(18,4) as
insert into sdbs024 (bs02401,bs02402,bs02403,bs02404,bs02405,bs02406,bs02407,bs02408,bs02409,bs02410,bs02411,bs02412)
values (@bs02401,@bs02402,@bs02403,@bs02404,@bs02405,@bs02406,@bs02407,@bs02408,@bs02409,@bs02410,@bs02411,@bs02412)
GO
create procedure sp_sdbs024_update @bs02401 varchar(200), @bs02402 varchar(200), @bs02403 varchar(200), @bs02404 varchar(200), @bs02405 decimal(18,4), @bs02406 varchar(200), @bs02407 varchar(200), @bs02408 decimal(18,4), @bs02409 decimal(18,4), @bs02410 varchar(200), @bs02411 varchar(200), @bs02412 decimal(18,4) as
update sdbs024 set bs02402=@bs02402, bs02403=@bs02403, bs02404=@bs02404, bs02405=@bs02405, bs02406=@bs02406, bs02407=@bs02407, bs02408=@bs02408, bs02409=@bs02409, bs02410=@bs02410, bs02411=@bs02411, bs02412=@bs02412
where bs02401=@bs02401
GO
create procedure sp_sdbs024_delete @bs02401 varchar(200) as
delete sdbs024 where bs02401=@bs02401
GO
create procedure sp_sdbs023_delete @bs02301 varchar(200) as
delete sdbs024 where bs02402=@bs02301
delete sdbs023 where bs02301=@bs02301
GO
create procedure sp_sdim090_insert @im09001 varchar(200), @im09002 varchar(200), @im09003 varchar(200), @im09004 varchar(200), @im09005 varchar(200), @im09006 varchar(200), @im09007 varchar(200), @im09008 varchar(200), @im09009 decimal(18,4), @im09010 varchar(200), @im09011 varchar(200), @im09012 varchar(200), @im09013 varchar(200), @im09014 varchar(200), @im09015 int, @im09016 varchar(200), @im09017 varchar(200), @im09018 varchar(200), @im09019 int, @im09020 int, @im09021 decimal(18,4) as
insert into sdim090 (im09001,im09002,im09003,im09004,im09005,im09006,im09007,im09008,im09009,im09010,im09011,im09012,im09013,im09014,im09015,im09016,im09017,im09018,im09019,im09020,im09021)
values (@im09001,@im09002,@im09003,@im09004,@im09005,@im09006,@im09007,@im09008,@im09009,@im09010,@im09011,@im09012,@im09013,@im09014,@im09015,@im09016,@im09017,@im09018,@im09019,@im09020,@im09021)
GO
create procedure sp_sdim090_update @im09001 varchar(200), @im09002 varchar(200), @im09003 varchar(200), @im09004 varchar(200), @im09005 varchar(200), @im09006 varchar(200), @im09007 varchar(200), @im09008 varchar(200), @im09009 decimal(18,4), @im09010 varchar(200), @im09011 varchar(200), @im09012 varchar(200), @im09013 varchar(200), @im09014 varchar(200), @im09015 int, @im09016 varchar(200), @im09017 varchar(200), @im09018 varchar(200), @im09019 int, @im09020 int, @im09021 decimal(18,4) as
update sdim090 set im09002=@im09002, im09003=@im09003, im09004=@im09004, im09005=@im09005, im09006=@im09006, im09007=@im09007, im09008=@im09008, im09009=@im09009, im09010=@im09010, im09011=@im09011, im09012=@im09012, im09013=@im09013, im09014=@im09014, im09015=@im09015, im09016=@im09016, im09017=@im09017, im09018=@im09018, im09019=@im09019, im09020=@im09020, im09021=@im09021
where im09001=@im09001
GO
create procedure sp_sdim091_insert @im09101 varchar(200), @im09102 varchar(200), @im09103 varchar(200), @im09104 decimal(18,4), @im09105 varchar(200), @im09106 decimal(18,4) as
insert into sdim091 (im09101,im09102,im09103,im09104,im09105,im09106)
values (@im09101,@im09102,@im09103,@im09104,@im09105,@im09106)
GO
create procedure sp_sdim091_update @im09101 varchar(200), @im09102 varchar(200), @im09103 varchar(200), @im09104 decimal(18,4), @im09105 varchar(200), @im09106 decimal(18,4) as
update sdim091 set im09102=@im09102, im09103=@im09103, im09104=@im09104, im09105=@im09105, im09106=@im09106
where im09101=@im09101
GO
create procedure sp_sdim091_delete @im09101 varchar(200) as
delete sdim091 where im09101=@im09101
GO
create procedure sp_sdim090_delete @im09001 varchar(200) as
delete sdim091 where im09102=@im09001
delete sdim090 where im09001=@im09001
GO
create procedure sp_sdim092_insert @im09201 varchar(200), @im09202 varchar(200), @im09203 varchar(200), @im09204 varchar(200), @im09205 varchar(200), @im09206 varchar(200), @im09207 varchar(200), @im09208 varchar(200), @im09209 decimal(18,4), @im09210 varchar(200), @im09211 varchar(200), @im09212 varchar(200), @im09213 varchar(200), @im09214 varchar(200), @im09215 int, @im09216 varchar(200), @im09217 varchar(200), @im09218 varchar(200), @im09219 int, @im09220 int, @im09221 decimal(18,4) as
insert into sdim092 (im09201,im09202,im09203,im09204,im09205,im09206,im09207,im09208,im09209,im09210,im09211,im09212,im09213,im09214,im09215,im09216,im09217,im09218,im09219,im09220,im09221)
values (@im09201,@im09202,@im09203,@im09204,@im09205,@im09206,@im09207,@im09208,@im09209,@im09210,@im09211,@im09212,@im09213,@im09214,@im09215,@im09216,@im09217,@im09218,@im09219,@im09220,@im09221)
GO
create procedure sp_sdim092_update @im09201 varchar(200), @im09202 varchar(200), @im09203 varchar(200), @im09204 varchar(200), @im09205 varchar(200), @im09206 varchar(200), @im09207 varchar(200), @im09208 varchar(200), @im09209 decimal(18,4), @im09210 varchar(200), @im09211 varchar(200), @im09212 varchar(200), @im09213 varchar(200), @im09214 varchar(200), @im09215 int, @im09216 varchar(200), @im09217 varchar(200), @im09218 varchar(200), @im09219 int, @im09220 int, @im09221 decimal(18,4) as
update sdim092 set im09202=@im09202, im09203=@im09203, im09204=@im09204, im09205=@im09205, im09206=@im09206, im09207=@im09207, im09208=@im09208, im09209=@im09209, im09210=@im09210, im09211=@im09211, im09212=@im09212, im09213=@im09213, im09214=@im09214, im09215=@im09215, im09216=@im09216, im09217=@im09217, im09218=@im09218, im09219=@im09219, im09220=@im09220, im09221=@im09221
where im09201=@im09201
GO
create procedure sp_sdim093_insert @im09301 varchar(200), @im09302 varchar(200), @im09303 varchar(200), @im09304 decimal(18,4), @im09305 varchar(200), @im09306 decimal(18,4) as
insert into sdim093 (im09301,im09302,im09303,im09304,im09305,im09306)
values (@im09301,@im09302,@im09303,@im09304,@im09305,@im09306)
GO
create procedure sp_sdim093_update @im09301 varchar(200), @im09302 varchar(200), @im09303 varchar(200), @im09304 decimal(18,4), @im09305 varchar(200), @im09306 decimal(18,4) as
update sdim093 set im09302=@im09302, im09303=@im09303, im09304=@im09304, im09305=@im09305, im09306=@im09306
where im09301=@im09301
GO
create procedure sp_sdim093_delete @im09301 varchar(200) as
delete sdim093 where im09301=@im09301
GO
create procedure sp_sdim092_delete @im09201 varchar(200) as
delete sdim093 where im09302=@im09201
delete sdim092 where im09201=@im09201
GO
create procedure sp_sdym010_insert @ym01001 varchar(200), @ym01002 varchar(200), @ym01003 varchar(200), @ym01004 varchar(200), @ym01005 decimal(18,4), @ym01006 decimal(18,4), @ym01007 varchar(200), @ym01008 varchar(200), @ym01009 varchar(200), @ym01010 int, @ym01011 varchar(200), @ym01012 int, @ym01013 varchar(200), @ym01014 varchar(200), @ym01015 int, @ym01016 decimal(18,4), @ym01017 decimal(18,4), @ym01018 varchar(200), @ym01019 varchar(200), @ym01020 varchar(200) as
insert into sdym010 (ym01001,ym01002,ym01003,ym01004,ym01005,ym01006,ym01007,ym01008,ym01009,ym01010,ym01011,ym01012,ym01013,ym01014,ym01015,ym01016,ym01017,ym01018,ym01019,ym01020)
values (@ym01001,@ym01002,@ym01003,@ym01004,@ym01005,@ym01006,@ym01007,@ym01008,@ym01009,@ym01010,@ym01011,@ym01012,@ym01013,@ym01014,@ym01015,@ym01016,@ym01017,@ym01018,@ym01019,@ym01020)
GO
create procedure sp_sdym010_update @ym01001 varchar(200), @ym01002 varchar(200), @ym01003 varchar(200), @ym01004 varchar(200), @ym01005 decimal(18,4), @ym01006 decimal(18,4), @ym01007 varchar(200), @ym01008 varchar(200), @ym01009 varchar(200), @ym01010 int, @ym01011 varchar(200), @ym01012 int, @ym01013 varchar(200), @ym01014 varchar(200), @ym01015 int, @ym01016 decimal(18,4), @ym01017 decimal(18,4), @ym01018 varchar(200), @ym01019 varchar(200), @ym01020 varchar(200) as
update sdym010 set ym01002=@ym01002, ym01003=@ym01003, ym01004=@ym01004, ym01005=@ym01005, ym01006=@ym01006, ym01007=@ym01007, ym01008=@ym01008, ym01009=@ym01009, ym01010=@ym01010, ym01011=@ym01011, ym01012=@ym01012, ym01013=@ym01013, ym01014=@ym01014, ym01015=@ym01015, ym01016=@ym01016, ym01017=@ym01017, ym01018=@ym01018, ym01019=@ym01019, ym01020=@ym01020
where ym01001=@ym01001
GO
create procedure sp_sdym011_insert @ym01101 varchar(200), @ym01102 varchar(200), @ym01103 varchar(200), @ym01104 varchar(200), @ym01105 varchar(200), @ym01106 varchar(200), @ym01107 varchar(200), @ym01108 varchar(200), @ym01109 varchar(200), @ym01110 varchar(200) as
insert into sdym011 (ym01101,ym01102,ym01103,ym01104,ym01105,ym01106,ym01107,ym01108,ym01109,ym01110)
values (@ym01101,@ym01102,@ym01103,@ym01104,@ym01105,@ym01106,@ym01107,@ym01108,@ym01109,@ym01110)
GO
create procedure sp_sdym011_update @ym01101 varchar(200), @ym01102 varchar(200), @ym01103 varchar(200), @ym01104 varchar(200), @ym01105 varchar(200), @ym01106 varchar(200), @ym01107 varchar(200), @ym01108 varchar(200), @ym01109 varchar(200), @ym01110 varchar(200) as
update sdym011 set ym01102=@ym01102, ym01103=@ym01103, ym01104=@ym01104, ym01105=@ym01105, ym01106=@ym01106, ym01107=@ym01107, ym01108=@ym01108, ym01109=@ym01109, ym01110=@ym01110
where ym01101=@ym01101
GO
create procedure sp_sdym011_delete @ym01101 varchar(200) as
delete sdym011 where ym01101=@ym01101
GO
create procedure sp_sdym010_delete @ym01001 varchar(200) as
delete sdym011 where ym01102=@ym01001
delete sdym010 where ym01001=@ym01001
GO
create procedure sp_sdoa011_insert @oa01101 varchar(200), @oa01102 varchar(200), @oa01103 varchar(200), @oa01104 varchar(200), @oa01105 varchar(200), @oa01106 varchar(200), @oa01107 int, @oa01108 int, @oa01109 int as
insert into sdoa011 (oa01101,oa01102,oa01103,oa01104,oa01105,oa01106,oa01107,oa01108,oa01109)
values (@oa01101,@oa01102,@oa01103,@oa01104,@oa01105,@oa01106,@oa01107,@oa01108,@oa01109)
GO
create procedure sp_sdoa011_update @oa01101 varchar(200), @oa01102 varchar(200), @oa01103 varchar(200), @oa01104 varchar(200), @oa01105 varchar(200), @oa01106 varchar(200), @oa01107 int, @oa01108 int, @oa01109 int as
update sdoa011 set oa01102=@oa01102, oa01103=@oa01103, oa01104=@oa01104, oa01105=@oa01105, oa01106=@oa01106, oa01107=@oa01107, oa01108=@oa01108, oa01109=@oa01109
where oa01101=@oa01101
GO
create procedure sp_sdoa012_insert @oa01201 varchar(200), @oa01202 varchar(200), @oa01203 varchar(200), @oa01204 varchar(200), @oa01205 varchar(200), @oa01206 varchar(200), @oa01207 varchar(200), @oa01208 varchar(200), @oa01209 varchar(200), @oa01210 varchar(200), @oa01211 varchar(200), @oa01212 varchar(200), @oa01213 varchar(200), @oa01214 int as
insert into sdoa012 (oa01201,oa01202,oa01203,oa01204,oa01205,oa01206,oa01207,oa01208,oa01209,oa01210,oa01211,oa01212,oa01213,oa01214)
values (@oa01201,@oa01202,@oa01203,@oa01204,@oa01205,@oa01206,@oa01207,@oa01208,@oa01209,@oa01210,@oa01211,@oa01212,@oa01213,@oa01214)
insert into sdpz043 (pz04301,pz04302,pz04303,pz04304,pz04305,pz04306,pz04307,pz04308,pz04309,pz04310,pz04311,pz04312,pz04313,pz04314,pz04315,pz04316)
select newid(),isnull((select top 1 oa00902 from sdoa009 where oa00901=oa01104),''),@oa01208,@oa01205,convert(varchar(20),getdate(),20),@oa01209,0,@oa01207,oa01105,convert(varchar(20),getdate(),20),'',oa01102,oa01103,case when @oa01204='0' then 1 else 0 end,@oa01204,oa01101
from sdoa011 where oa01101=@oa01202
GO
create procedure sp_sdoa012_update @oa01201 varchar(200), @oa01202 varchar(200), @oa01203 varchar(200), @oa01204 varchar(200), @oa01205 varchar(200), @oa01206 varchar(200), @oa01207 varchar(200), @oa01208 varchar(200), @oa01209 varchar(200), @oa01210 varchar(200), @oa01211 varchar(200), @oa01212 varchar(200), @oa01213 varchar(200), @oa01214 int as
update sdoa012 set oa01202=@oa01202, oa01203=@oa01203, oa01204=@oa01204, oa01205=@oa01205, oa01206=@oa01206, oa01207=@oa01207, oa01208=@oa01208, oa01209=@oa01209, oa01210=@oa01210, oa01211=@oa01211, oa01212=@oa01212, oa01213=@oa01213, oa01214=@oa01214
where oa01201=@oa01201
GO
create procedure sp_sdoa012_delete @oa01201 varchar(200) as
delete sdoa012 where oa01201=@oa01201
GO
create procedure sp_sdoa011_delete @oa01101 varchar(200) as
delete sdoa012 where oa01202=@oa01101
delete sdoa011 where oa01101=@oa01101
GO
create procedure sp_sdbs001_insert @bs00101 varchar(200), @bs00102 varchar(200), @bs00103 varchar(200) as
insert into sdbs001 (bs00101,bs00102,bs00103)
values (@bs00101,@bs00102,@bs00103)
GO
create procedure sp_sdbs001_update @bs00101 varchar(200), @bs00102 varchar(200), @bs00103 varchar(200) as
update sdbs001 set bs00102=@bs00102, bs00103=@bs00103
where bs00101=@bs00101
GO
create procedure sp_sdbs001_delete @bs00101 varchar(200) as
delete sdbs001 where bs00101=@bs00101
GO
