-- Schema of the app server database (T-SQL). Column names are those the program reads.
create table sdbs001 (
  bs00101 varchar(200) primary key,
  bs00102 varchar(200),
  bs00103 varchar(200)
)
GO
create table sdbs002 (
  bs00201 varchar(200) primary key,
  bs00202 varchar(200),
  bs00203 varchar(200),
  bs00204 varchar(200),
  bs00205 varchar(200),
  bs00206 varchar(200),
  bs00207 varchar(200),
  bs00208 varchar(200),
  bs00209 varchar(200),
  bs00210 decimal(18,4),
  bs00211 decimal(18,4),
  bs00212 varchar(200),
  bs00213 varchar(200),
  bs00214 varchar(200),
  bs00215 varchar(200),
  bs00216 varchar(200),
  bs00217 varchar(200),
  bs00218 varchar(200),
  bs00219 varchar(200),
  bs00220 varchar(200),
  bs00221 varchar(200),
  bs00222 varchar(200),
  bs00223 varchar(200),
  bs00224 varchar(200),
  bs00225 varchar(200),
  bs00226 varchar(200),
  bs00227 varchar(200),
  bs00228 varchar(200),
  bs00229 varchar(200),
  bs00230 varchar(200),
  bs00231 varchar(200),
  bs00232 varchar(200),
  bs00233 int
)
GO
create table sdbs003 (
  bs00301 varchar(200) primary key,
  bs00302 varchar(200),
  bs00303 varchar(200),
  bs00304 varchar(200),
  bs00305 varchar(200),
  bs00306 varchar(200),
  bs00307 varchar(200),
  bs00308 int,
  bs00309 varchar(200),
  bs00310 varchar(200),
  bs00311 varchar(200),
  bs00312 varchar(200),
  bs00313 int,
  bs00314 decimal(18,4),
  bs00315 int,
  bs00316 decimal(18,4),
  bs00317 varchar(200),
  bs00318 varchar(200),
  bs00319 varchar(200),
  bs00320 varchar(200),
  bs00321 varchar(200),
  bs00322 varchar(200),
  bs00323 varchar(200),
  bs00324 varchar(200),
  bs00325 varchar(200),
  bs00326 decimal(18,4)
)
GO
create table sdbs004 (
  bs00401 varchar(200) primary key,
  bs00402 varchar(200),
  bs00403 varchar(200),
  bs00404 varchar(200),
  bs00405 decimal(18,4),
  bs00406 decimal(18,4),
  bs00407 decimal(18,4),
  bs00408 int,
  bs00409 decimal(18,4),
  bs00410 int,
  bs00411 varchar(200),
  bs00412 decimal(18,4),
  bs00413 decimal(18,4),
  bs00414 varchar(200),
  bs00415 varchar(200),
  bs00416 varchar(200),
  bs00417 decimal(18,4)
)
GO
create table sdbs005 (
  bs00501 varchar(200) primary key,
  bs00502 varchar(200),
  bs00503 varchar(200),
  bs00504 varchar(200),
  bs00505 varchar(200),
  bs00506 varchar(200),
  bs00507 varchar(200),
  bs00508 varchar(200),
  bs00509 int,
  bs00510 varchar(200),
  bs00511 varchar(200),
  bs00512 varchar(200),
  bs00513 varchar(200),
  bs00514 int,
  bs00515 decimal(18,4),
  bs00516 varchar(200)
)
GO
create table sdbs006 (
  bs00601 varchar(200) primary key,
  bs00602 varchar(200),
  bs00603 varchar(200),
  bs00604 varchar(200),
  bs00605 decimal(18,4),
  bs00606 varchar(200),
  bs00607 decimal(18,4),
  bs00608 decimal(18,4),
  bs00609 varchar(200),
  bs00610 varchar(200),
  bs00611 varchar(200),
  bs00612 varchar(200),
  bs00613 decimal(18,4),
  bs00614 decimal(18,4)
)
GO
create table sdbs009 (
  bs00901 varchar(200) primary key,
  bs00902 varchar(200),
  bs00903 varchar(200),
  bs00904 varchar(200),
  bs00905 varchar(200),
  bs00906 decimal(18,4),
  bs00907 decimal(18,4),
  bs00908 decimal(18,4)
)
GO
create table sdbs015 (
  bs01501 varchar(200) primary key,
  bs01502 varchar(200),
  bs01503 varchar(200),
  bs01504 varchar(200),
  bs01505 varchar(200),
  bs01506 varchar(200),
  bs01507 varchar(200),
  bs01508 int,
  bs01509 varchar(200),
  bs01510 varchar(200),
  bs01511 varchar(200),
  bs01512 varchar(200),
  bs01513 int,
  bs01514 decimal(18,4),
  bs01515 int,
  bs01516 varchar(200),
  bs01517 decimal(18,4),
  bs01518 varchar(200),
  bs01519 varchar(200),
  bs01520 varchar(200),
  bs01521 varchar(200),
  bs01522 varchar(200),
  bs01523 varchar(200),
  bs01524 varchar(200),
  bs01525 varchar(200),
  bs01526 varchar(200),
  bs01527 varchar(200),
  bs01528 varchar(200),
  bs01529 varchar(200),
  bs01530 varchar(200)
)
GO
create table sdbs016 (
  bs01601 varchar(200) primary key,
  bs01602 varchar(200),
  bs01603 varchar(200),
  bs01604 varchar(200),
  bs01605 decimal(18,4),
  bs01606 decimal(18,4),
  bs01607 decimal(18,4),
  bs01608 int,
  bs01609 decimal(18,4),
  bs01610 decimal(18,4),
  bs01611 varchar(200),
  bs01612 varchar(200),
  bs01613 varchar(200),
  bs01614 varchar(200),
  bs01615 varchar(200),
  bs01616 decimal(18,4),
  bs01617 decimal(18,4),
  bs01618 decimal(18,4)
)
GO
create table sdbs017 (
  bs01701 varchar(200) primary key,
  bs01702 varchar(200),
  bs01703 varchar(200),
  bs01704 varchar(200),
  bs01705 varchar(200),
  bs01706 varchar(200),
  bs01707 varchar(200),
  bs01708 varchar(200),
  bs01709 int,
  bs01710 varchar(200),
  bs01711 varchar(200),
  bs01712 varchar(200),
  bs01713 varchar(200),
  bs01714 varchar(200),
  bs01715 varchar(200),
  bs01716 int,
  bs01717 decimal(18,4)
)
GO
create table sdbs018 (
  bs01801 varchar(200) primary key,
  bs01802 varchar(200),
  bs01803 varchar(200),
  bs01804 varchar(200),
  bs01805 decimal(18,4),
  bs01806 varchar(200),
  bs01807 decimal(18,4),
  bs01808 decimal(18,4),
  bs01809 decimal(18,4),
  bs01810 varchar(200),
  bs01811 decimal(18,4),
  bs01812 varchar(200),
  bs01813 decimal(18,4),
  bs01814 decimal(18,4),
  bs01815 decimal(18,4)
)
GO
create table sdbs021 (
  bs02101 varchar(200) primary key,
  bs02102 varchar(200),
  bs02103 varchar(200),
  bs02104 varchar(200),
  bs02105 varchar(200),
  bs02106 varchar(200),
  bs02107 varchar(200),
  bs02108 varchar(200),
  bs02109 int,
  bs02110 varchar(200),
  bs02111 varchar(200),
  bs02112 varchar(200),
  bs02113 varchar(200),
  bs02114 decimal(18,4),
  bs02115 varchar(200),
  bs02116 int,
  bs02117 decimal(18,4)
)
GO
create table sdbs022 (
  bs02201 varchar(200) primary key,
  bs02202 varchar(200),
  bs02203 varchar(200),
  bs02204 varchar(200),
  bs02205 decimal(18,4),
  bs02206 varchar(200),
  bs02207 decimal(18,4),
  bs02208 varchar(200),
  bs02209 decimal(18,4),
  bs02210 decimal(18,4),
  bs02211 varchar(200),
  bs02212 varchar(200),
  bs02213 decimal(18,4)
)
GO
create table sdbs023 (
  bs02301 varchar(200) primary key,
  bs02302 varchar(200),
  bs02303 varchar(200),
  bs02304 varchar(200),
  bs02305 varchar(200),
  bs02306 varchar(200),
  bs02307 varchar(200),
  bs02308 varchar(200),
  bs02309 int,
  bs02310 varchar(200),
  bs02311 varchar(200),
  bs02312 varchar(200),
  bs02313 varchar(200),
  bs02314 decimal(18,4),
  bs02315 varchar(200),
  bs02316 int,
  bs02317 decimal(18,4)
)
GO
create table sdbs024 (
  bs02401 varchar(200) primary key,
  bs02402 varchar(200),
  bs02403 varchar(200),
  bs02404 varchar(200),
  bs02405 decimal(18,4),
  bs02406 varchar(200),
  bs02407 varchar(200),
  bs02408 decimal(18,4),
  bs02409 decimal(18,4),
  bs02410 varchar(200),
  bs02411 varchar(200),
  bs02412 decimal(18,4)
)
GO
create table sdbs037 (
  bs03701 varchar(200) primary key,
  bs03702 varchar(200),
  bs03703 varchar(200),
  bs03704 decimal(18,4),
  bs03705 decimal(18,4)
)
GO
create table sdim090 (
  im09001 varchar(200) primary key,
  im09002 varchar(200),
  im09003 varchar(200),
  im09004 varchar(200),
  im09005 varchar(200),
  im09006 varchar(200),
  im09007 varchar(200),
  im09008 varchar(200),
  im09009 decimal(18,4),
  im09010 varchar(200),
  im09011 varchar(200),
  im09012 varchar(200),
  im09013 varchar(200),
  im09014 varchar(200),
  im09015 int,
  im09016 varchar(200),
  im09017 varchar(200),
  im09018 varchar(200),
  im09019 int,
  im09020 int,
  im09021 decimal(18,4)
)
GO
create table sdim091 (
  im09101 varchar(200) primary key,
  im09102 varchar(200),
  im09103 varchar(200),
  im09104 decimal(18,4),
  im09105 varchar(200),
  im09106 decimal(18,4)
)
GO
create table sdim092 (
  im09201 varchar(200) primary key,
  im09202 varchar(200),
  im09203 varchar(200),
  im09204 varchar(200),
  im09205 varchar(200),
  im09206 varchar(200),
  im09207 varchar(200),
  im09208 varchar(200),
  im09209 decimal(18,4),
  im09210 varchar(200),
  im09211 varchar(200),
  im09212 varchar(200),
  im09213 varchar(200),
  im09214 varchar(200),
  im09215 int,
  im09216 varchar(200),
  im09217 varchar(200),
  im09218 varchar(200),
  im09219 int,
  im09220 int,
  im09221 decimal(18,4)
)
GO
create table sdim093 (
  im09301 varchar(200) primary key,
  im09302 varchar(200),
  im09303 varchar(200),
  im09304 decimal(18,4),
  im09305 varchar(200),
  im09306 decimal(18,4)
)
GO
create table sdoa001 (
  oa00101 varchar(200) primary key,
  oa00102 varchar(200),
  oa00103 varchar(200),
  oa00104 varchar(200),
  oa00105 varchar(200),
  oa00106 varchar(200),
  oa00107 varchar(200)
)
GO
create table sdoa009 (
  oa00901 varchar(200) primary key,
  oa00902 varchar(200),
  oa00903 varchar(200),
  oa00904 varchar(200)
)
GO
create table sdoa010 (
  oa01001 varchar(200) primary key,
  oa01002 varchar(200),
  oa01003 varchar(200),
  oa01004 varchar(200),
  oa01005 varchar(200),
  oa01006 varchar(200),
  oa01007 varchar(200),
  oa01008 varchar(200),
  oa01009 varchar(200),
  oa01010 varchar(200),
  oa01011 varchar(200),
  oa01012 varchar(200),
  oa01013 varchar(200)
)
GO
create table sdoa011 (
  oa01101 varchar(200) primary key,
  oa01102 varchar(200),
  oa01103 varchar(200),
  oa01104 varchar(200),
  oa01105 varchar(200),
  oa01106 varchar(200),
  oa01107 int,
  oa01108 int,
  oa01109 int
)
GO
create table sdoa012 (
  oa01201 varchar(200) primary key,
  oa01202 varchar(200),
  oa01203 varchar(200),
  oa01204 varchar(200),
  oa01205 varchar(200),
  oa01206 varchar(200),
  oa01207 varchar(200),
  oa01208 varchar(200),
  oa01209 varchar(200),
  oa01210 varchar(200),
  oa01211 varchar(200),
  oa01212 varchar(200),
  oa01213 varchar(200),
  oa01214 int
)
GO
create table sdoa050 (
  oa05001 varchar(200) primary key,
  oa05002 varchar(200),
  oa05003 varchar(200),
  oa05004 int,
  oa05005 varchar(200),
  oa05006 varchar(200)
)
GO
create table sdoa060 (
  oa06001 varchar(200) primary key,
  oa06002 varchar(200),
  oa06003 varchar(200),
  oa06004 varchar(200),
  oa06005 varchar(200),
  oa06006 varchar(200),
  oa06007 varchar(200),
  oa06008 varchar(200)
)
GO
create table sdpa001 (
  pa00101 varchar(200) primary key,
  pa00102 varchar(200),
  pa00103 varchar(200),
  pa00104 varchar(200),
  pa00105 varchar(200),
  pa00106 varchar(200),
  pa00107 varchar(200)
)
GO
create table sdps004 (
  ps00401 varchar(200) primary key,
  ps00402 varchar(200),
  ps00403 varchar(200),
  ps00404 varchar(200),
  ps00405 varchar(200),
  ps00406 varchar(200),
  ps00407 varchar(200),
  ps00408 varchar(200),
  ps00409 varchar(200),
  ps00410 int,
  ps00411 int
)
GO
create table sdpz001 (
  pz00101 varchar(200) primary key,
  pz00102 varchar(200),
  pz00103 varchar(200),
  pz00104 varchar(4000),
  pz00105 varchar(4000),
  pz00106 varchar(200),
  pz00107 varchar(200),
  pz00108 varchar(200),
  pz00109 varchar(200),
  pz00110 varchar(200),
  pz00111 varchar(200),
  pz00112 varchar(200),
  pz00113 varchar(200),
  pz00114 varchar(200),
  pz00115 varchar(200),
  pz00116 varchar(200),
  pz00117 varchar(200),
  pz00118 varchar(200),
  pz00119 varchar(200),
  pz00120 varchar(4000),
  pz00121 varchar(4000),
  pz00122 varchar(200),
  pz00123 varchar(200),
  pz00124 varchar(200),
  pz00125 varchar(200),
  pz00126 varchar(200),
  pz00127 varchar(200),
  pz00128 varchar(200),
  pz00129 varchar(200),
  pz00130 varchar(200),
  pz00131 varchar(200),
  pz00132 varchar(200),
  pz00133 varchar(200),
  pz00134 varchar(200),
  pz00135 varchar(200),
  pz00136 varchar(200),
  pz00137 varchar(200),
  pz00138 varchar(200),
  pz00139 varchar(200),
  pz00140 varchar(200),
  pz00141 varchar(200),
  pz00142 varchar(200),
  pz00143 varchar(200),
  pz00144 varchar(200),
  pz00145 varchar(200),
  pz00146 varchar(200),
  pz00147 varchar(200),
  pz00148 varchar(200),
  pz00149 varchar(200),
  pz00150 varchar(200),
  pz00151 varchar(200),
  pz00152 varchar(200),
  pz00153 varchar(200),
  pz00154 varchar(200),
  pz00155 varchar(200),
  pz00156 varchar(200),
  pz00157 varchar(200),
  pz00158 varchar(200),
  pz00159 varchar(200),
  pz00160 varchar(200),
  p00156 varchar(200)
)
GO
create table sdpz002 (
  pz00201 varchar(200) primary key,
  pz00202 varchar(200),
  pz00203 varchar(200),
  pz00204 varchar(200),
  pz00205 varchar(200),
  pz00206 varchar(200),
  pz00207 varchar(200),
  pz00208 varchar(200)
)
GO
create table sdpz005 (
  pz00501 varchar(200) primary key,
  pz00502 varchar(200),
  pz00503 varchar(200),
  pz00504 varchar(4000),
  pz00505 varchar(200),
  pz00506 varchar(200),
  pz00507 varchar(200),
  pz00508 varchar(200),
  pz00509 varchar(200),
  pz00510 varchar(200)
)
GO
create table sdpz008 (
  pz00801 varchar(200) primary key,
  pz00802 varchar(200),
  pz00803 varchar(200),
  pz00804 varchar(200),
  pz00805 varchar(200),
  pz00806 varchar(200),
  pz00807 varchar(200),
  pz00808 varchar(200),
  pz00809 varchar(200),
  pz00810 varchar(200),
  pz00811 varchar(200),
  pz00812 int,
  pz00813 int,
  pz00814 varchar(200),
  pz00815 varchar(200),
  pz00816 varchar(200),
  pz00817 varchar(200),
  pz00818 varchar(200),
  pz00819 varchar(200),
  pz00820 varchar(200),
  pz00821 varchar(200),
  pz00822 int,
  pz00823 varchar(200),
  pz00824 varchar(200),
  pz00825 varchar(200),
  pz00826 int,
  pz00827 int
)
GO
create table sdpz010 (
  pz01001 varchar(200) primary key,
  pz01002 varchar(200),
  pz01003 varchar(200),
  pz01004 varchar(200),
  pz01005 varchar(200),
  pz01006 varchar(200),
  pz01007 varchar(200),
  pz01008 varchar(200),
  pz01009 varchar(200),
  pz01010 varchar(200),
  pz01011 varchar(200),
  pz01012 varchar(200),
  pz01013 varchar(200),
  pz01014 varchar(200),
  pz01015 varchar(200),
  pz01016 varchar(200),
  pz01017 varchar(200),
  pz01018 varchar(200),
  pz01019 varchar(200),
  pz01020 varchar(200),
  pz01021 int
)
GO
create table sdpz013 (
  pz01301 varchar(200) primary key,
  pz01302 varchar(200),
  pz01303 varchar(200),
  pz01304 varchar(200),
  pz01305 varchar(200),
  pz01306 varchar(200),
  pz01307 varchar(200),
  pz01308 varchar(200),
  pz01309 varchar(200),
  pz01310 varchar(200),
  pz01311 varchar(200),
  pz01312 varchar(200),
  pz01313 varchar(200),
  pz01314 varchar(200),
  pz01315 varchar(4000)
)
GO
create table sdpz017 (
  pz01701 varchar(200) primary key,
  pz01702 varchar(200),
  pz01703 varchar(200),
  pz01704 varchar(200),
  pz01705 varchar(200),
  pz01706 varchar(200),
  pz01707 int
)
GO
create table sdpz025 (
  pz02501 varchar(200) primary key,
  pz02502 varchar(200),
  pz02503 varchar(200),
  pz02504 varchar(200)
)
GO
create table sdpz027 (
  pz02701 varchar(200) primary key,
  pz02702 varchar(200),
  pz02703 varchar(200),
  pz02704 varchar(200),
  pz02705 varchar(200),
  pz02706 varchar(200),
  pz02707 varchar(200),
  pz02708 varchar(200)
)
GO
create table sdpz029 (
  pz02901 varchar(200) primary key,
  pz02902 varchar(200),
  pz02903 varchar(200),
  pz02904 varchar(200),
  pz02905 varchar(4000),
  pz02906 int,
  pz02907 varchar(200),
  pz02908 varchar(200),
  pz02909 varchar(200),
  pz02910 varchar(200),
  pz02911 varchar(200),
  pz02912 varchar(200),
  pz02913 varchar(200),
  pz02914 varchar(200)
)
GO
create table sdpz043 (
  pz04301 varchar(200) primary key,
  pz04302 varchar(200),
  pz04303 varchar(200),
  pz04304 varchar(200),
  pz04305 varchar(200),
  pz04306 varchar(200),
  pz04307 int,
  pz04308 int,
  pz04309 varchar(200),
  pz04310 varchar(200),
  pz04311 varchar(4000),
  pz04312 varchar(200),
  pz04313 varchar(200),
  pz04314 int,
  pz04315 varchar(200),
  pz04316 varchar(200)
)
GO
create table sdst001 (
  st00101 varchar(200) primary key,
  st00102 varchar(200)
)
GO
create table sdst004 (
  st00401 varchar(200) primary key,
  st00402 varchar(200)
)
GO
create table sdst006 (
  st00601 varchar(200) primary key,
  st00602 varchar(200),
  st00603 varchar(200),
  st00604 varchar(200),
  st00605 varchar(200),
  st00606 varchar(200),
  st00607 varchar(200),
  st00608 varchar(200),
  st00609 varchar(200)
)
GO
create table sdst009 (
  st00901 varchar(200) primary key,
  st00902 varchar(200),
  st00903 varchar(200),
  st00904 varchar(200),
  st00905 varchar(200),
  st00906 varchar(200),
  st00907 varchar(200),
  st00908 varchar(200),
  st00909 varchar(200),
  st00910 varchar(200),
  st00911 varchar(200),
  st00912 varchar(200),
  st00913 varchar(200),
  st00914 int,
  st00915 int,
  st00916 varchar(200),
  st00917 varchar(200),
  st00918 varchar(200),
  st00919 varchar(200),
  st00920 int,
  st00921 int,
  st00922 varchar(200)
)
GO
create table sdst011 (
  st01101 varchar(200) primary key,
  st01102 varchar(200),
  st01103 varchar(200),
  st01104 varchar(200),
  st01105 varchar(200),
  st01106 varchar(200),
  st01107 varchar(200),
  st01108 varchar(200),
  st01109 int
)
GO
create table sdst050 (
  st05001 varchar(200) primary key,
  st05002 varchar(200),
  st05003 varchar(200),
  st05004 varchar(200),
  st05005 varchar(200),
  st05006 varchar(200),
  st05007 varchar(200),
  st05008 varchar(200),
  st05009 int,
  st05010 varchar(200),
  st05011 varchar(200),
  st05012 varchar(200)
)
GO
create table sdym005 (
  ym00501 varchar(200) primary key,
  ym00502 varchar(200),
  ym00503 varchar(200),
  ym00504 varchar(200),
  ym00505 varchar(200),
  ym00506 varchar(200),
  ym00507 varchar(200),
  ym00508 varchar(200),
  ym00509 varchar(200),
  ym00510 varchar(200),
  ym00511 varchar(200),
  ym00512 int,
  ym00513 varchar(200),
  ym00514 int
)
GO
create table sdym006 (
  ym00601 varchar(200) primary key,
  ym00602 varchar(200),
  ym00603 varchar(200),
  ym00604 varchar(200),
  ym00605 varchar(200),
  ym00606 varchar(200),
  ym00607 varchar(200),
  ym00608 varchar(200),
  ym00609 varchar(200),
  ym00610 varchar(200),
  ym00611 varchar(200),
  ym00612 varchar(200),
  ym00613 varchar(200),
  ym00614 int,
  ym00615 int,
  ym00616 varchar(200),
  ym00617 varchar(200),
  ym00618 int,
  ym00619 varchar(200),
  ym00620 varchar(200),
  ym00621 decimal(18,4),
  ym00622 varchar(200),
  ym00623 int,
  ym00624 varchar(200)
)
GO
create table sdym007 (
  ym00701 varchar(200) primary key,
  ym00702 varchar(200),
  ym00703 varchar(200),
  ym00704 varchar(200),
  ym00705 varchar(200),
  ym00706 varchar(200),
  ym00707 varchar(200),
  ym00708 varchar(200),
  ym00709 varchar(200),
  ym00710 varchar(200)
)
GO
create table sdym010 (
  ym01001 varchar(200) primary key,
  ym01002 varchar(200),
  ym01003 varchar(200),
  ym01004 varchar(200),
  ym01005 decimal(18,4),
  ym01006 decimal(18,4),
  ym01007 varchar(200),
  ym01008 varchar(200),
  ym01009 varchar(200),
  ym01010 int,
  ym01011 varchar(200),
  ym01012 int,
  ym01013 varchar(200),
  ym01014 varchar(200),
  ym01015 int,
  ym01016 decimal(18,4),
  ym01017 decimal(18,4),
  ym01018 varchar(200),
  ym01019 varchar(200),
  ym01020 varchar(200)
)
GO
create table sdym011 (
  ym01101 varchar(200) primary key,
  ym01102 varchar(200),
  ym01103 varchar(200),
  ym01104 varchar(200),
  ym01105 varchar(200),
  ym01106 varchar(200),
  ym01107 varchar(200),
  ym01108 varchar(200),
  ym01109 varchar(200),
  ym01110 varchar(200)
)
GO
create table ProdCostCalc (
  ym00501 varchar(200) primary key,
  perCost decimal(18,4)
)
GO
